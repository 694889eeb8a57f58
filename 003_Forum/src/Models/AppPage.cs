namespace Forum.Models
{
    /// <summary>
    /// Explicit values start at 1, so 0 matches no page.
    /// </summary>
    public enum AppPage
    {
        GuideContentPage = 1,
        ExhibitionItemContentPage = 2
    }
}
