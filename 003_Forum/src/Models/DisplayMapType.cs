namespace Forum.Models
{
    /// <summary>
    /// Explicit values start at 1, so 0 matches no map type.
    /// </summary>
    public enum DisplayMapType
    {
        Image = 1,
        TileUrl = 2,
        Street = 3,
        Aerial = 4,
    }
}
