namespace Forum.Models.Guide
{
    /// <summary>
    /// A circular outdoor display area. Id is the display's id; Name is its geofence key;
    /// VenueId tells whose it is when the locations of every venue are asked for.
    /// </summary>
    public class GpsLocation
    {
        public int Id { get; set; }
        public int? VenueId { get; set; }
        public string Name { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double RadiusInMeter { get; set; }
    }
}
