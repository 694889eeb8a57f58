namespace Forum.Models.AppConfig
{
    /// <summary>
    /// Base of every per-language settings block; the app picks the block whose LocaleCode fits
    /// the device culture.
    /// </summary>
    public class Localization
    {
        public string LocaleCode { get; set; }
    }
}
