namespace Forum.Models.Misc
{
    /// <summary>
    /// Asks for a venue's guide configuration, telling the server about the device.
    /// </summary>
    public class GuideConfigurationQuery : ApiRequestBase
    {
        public int? VenueId { get; set; }
        public string PhoneModel { get; set; }
        public string HockeyAppReporterKey { get; set; }
        public string AppLocaleCode { get; set; }
        public string DeviceLocaleCode { get; set; }
        public double? MinScreenSize { get; set; }
        public double? MaxScreenSize { get; set; }
    }
}
