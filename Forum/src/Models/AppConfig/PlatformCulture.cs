namespace Forum.Models.AppConfig
{
    /// <summary>
    /// Splits a culture name such as "nb-NO" (or "nb_NO") into its language code "nb" and locale
    /// code "NO". A name without '-' has an empty locale code.
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            PlatformString = (platformCultureString ?? string.Empty).Replace('_', '-');
            var dashIndex = PlatformString.IndexOf('-');
            LanguageCode = dashIndex < 0 ? PlatformString : PlatformString.Substring(0, dashIndex);
            LocaleCode = dashIndex < 0 ? string.Empty : PlatformString.Substring(dashIndex + 1);
        }

        public string PlatformString { get; private set; }
        public string LanguageCode { get; private set; }
        public string LocaleCode { get; private set; }
    }
}
