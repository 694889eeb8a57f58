namespace ExtendedMap.Models
{
    /// <summary>
    /// A user interaction on the map, passed to MapOptions.MapCallbackCommand. Args is the tapped
    /// Position for map clicks and the MapMarker for marker clicks.
    /// </summary>
    public class MapAction
    {
        public MapAction(MapActionType type, object args)
        {
            Type = type;
            Args = args;
        }

        public MapActionType Type { get; }
        public object Args { get; }
    }
}
