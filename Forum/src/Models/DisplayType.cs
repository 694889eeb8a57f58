namespace Forum.Models
{
    /// <summary>
    /// Explicit values start at 1, so 0 matches no display type.
    /// </summary>
    public enum DisplayType
    {
        Screen = 1,
        Beacon = 2,
        Gps = 3,
        /// <summary>
        /// Located by a beacon or a GPS location, whichever the configuration has for the display;
        /// the app then retypes it as act_ble or act_gps.
        /// </summary>
        act = 4,

        // Other names the app uses for the same types.
        act_ble = Beacon,
        act_gps = Gps,
        Location = Gps,
        GpsPoint = Gps
    }
}
