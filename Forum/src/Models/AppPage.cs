namespace Forum.Models
{
    /// <summary>
    /// Explicit values start at 1, so 0 matches no page.
    /// </summary>
    public enum AppPage
    {
        GuideContentPage = 1,
        ExhibitionItemContentPage = 2,

        // Other names the app uses for the same pages.
        Guide = GuideContentPage,
        GuideDetails = ExhibitionItemContentPage
    }
}
