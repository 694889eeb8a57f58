namespace Forum.Models.Guide
{
    /// <summary>
    /// A map tile source; TileUrl holds the {z}/{x}/{y} placeholders of the tile address.
    /// </summary>
    public class MapTileProvider
    {
        public int Id { get; set; }
        public string TileUrl { get; set; }
        public int? TileWidth { get; set; }
        public int? TileHeight { get; set; }
        public int? MinZoomLevel { get; set; }
        public int? MaxZoomLevel { get; set; }
    }
}
