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
        ImageBackgroundWithTiles = 5,

        // Another name the app uses for aerial maps.
        Satellite = Aerial
    }
}
