/*
 * Holds tile source settings, made up of a URL template, tile width and height, and a zoom range,
 * all seeded from field initializers. The constructor and the chainable setters override only the
 * values they receive, and the zoom setter keeps the range ordered.
 */
namespace ExtendedMap.Models
{
    public class MapTilesOptions
    {
        public string TilesUrl = "https://a.tile.openstreetmap.org/{2}/{0}/{1}.png";
        public int MaximumZoomLevel = 20;
        public int MinimumZoomLevel = 0;
        public int TileHeight = 256;
        public int TileWidth = 256;

        public MapTilesOptions(string tilesUrl = null, int? tileWidth = null, int? tileHeight = null, int? minZoomLevel = null, int? maxZoomLevel = null)
        {
            // Each null argument keeps the initializer value, so a bare constructor call leaves
            // tile size 256 and zoom 0 to 20.
            TilesUrl = tilesUrl ?? TilesUrl;
            TileWidth = tileWidth ?? TileWidth;
            TileHeight = tileHeight ?? TileHeight;
            MinimumZoomLevel = minZoomLevel ?? MinimumZoomLevel;
            MaximumZoomLevel = maxZoomLevel ?? MaximumZoomLevel;
        }

        #region Setter Methods
        public MapTilesOptions SetTilesUrl(string tilesUrl)
        {
            // Unlike the constructor, this setter stores a null as it is instead of keeping the
            // previous template.
            TilesUrl = tilesUrl;
            return this;
        }

        public MapTilesOptions SetTilesSize(int? tilesSize)
        {
            // One value sets both dimensions, and null leaves both unchanged.
            TileWidth = tilesSize ?? TileWidth;
            TileHeight = tilesSize ?? TileHeight;
            return this;
        }

        public MapTilesOptions SetTilesSize(int? tilesWidth, int? tilesHeight)
        {
            TileWidth = tilesWidth ?? TileWidth;
            TileHeight = tilesHeight ?? TileHeight;
            return this;
        }

        public MapTilesOptions SetTilesZoomRange(int? min, int? max)
        {
            MinimumZoomLevel = min ?? MinimumZoomLevel;
            MaximumZoomLevel = max ?? MaximumZoomLevel;

            int temp;

            // Swaps reversed bounds: min 18 with max 5 ends as 5 to 18, and min 25 with the
            // default max 20 ends as 20 to 25.
            if(MaximumZoomLevel < MinimumZoomLevel)
            {
                temp = MaximumZoomLevel;
                MaximumZoomLevel = MinimumZoomLevel;
                MinimumZoomLevel = temp;
            }

            return this;
        }
        #endregion
    }
}
