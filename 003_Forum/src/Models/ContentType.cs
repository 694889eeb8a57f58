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
        Video_360 = 4
    }
}
