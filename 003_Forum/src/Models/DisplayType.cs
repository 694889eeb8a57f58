namespace Forum.Models
{
    /// <summary>
    /// Explicit values start at 1, so 0 matches no display type.
    /// </summary>
    public enum DisplayType
    {
        Screen = 1,
        Beacon = 2,
        Gps = 3
    }
}
