namespace Forum.Models.Misc
{
    /// <summary>
    /// Asks for the exhibition item shown at a display, in a language and audience, fitted to the
    /// device's screen.
    /// </summary>
    public class ExhibitionItemQuery : ApiRequestBase
    {
        public int? VenueId { get; set; }
        public int? DisplayId { get; set; }
        public int? LanguageId { get; set; }
        public int? AudienceId { get; set; }
        public string DeviceBackgroundColor { get; set; }
        public string DeviceLanguageCode { get; set; }
        public double? DeviceScreenHeight { get; set; }
        public double? DeviceScreenWidth { get; set; }
    }
}
