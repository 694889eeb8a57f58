namespace Forum.Models
{
    /// <summary>
    /// Na is 0, the value of an unset field.
    /// </summary>
    public enum ContentType
    {
        Na = 0,
        Html = 1,
        Video = 2,
        Audio = 3,
        Video_360 = 4,
        Image = 5,
        VIDEO_URL = 6,
        IFRAME_VIDEO_URL = 7,

        // Other names the app uses for the same kinds.
        Text = Html,
        Video360 = Video_360
    }
}
