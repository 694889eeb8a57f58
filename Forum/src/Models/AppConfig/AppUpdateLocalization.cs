namespace Forum.Models.AppConfig
{
    /// <summary>
    /// Texts, images and colours of the page that asks the user to update the app, with the store
    /// addresses per platform.
    /// </summary>
    public class AppUpdateLocalization : Localization
    {
        public string PageTitle { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }
        public string Image { get; set; }

        public string PageBackgroundColor { get; set; }
        public string TextBackgroundColor { get; set; }
        public string TextColor { get; set; }
        public string ButtonColor { get; set; }

        public string UpdateAppUrlAndroid { get; set; }
        public string UpdateAppUrliOS { get; set; }
    }
}
