namespace LannoLix.Common.Models
{
    /// <summary>
    /// A distance, made from and read in metres.
    /// </summary>
    public class DistanceConvertion
    {
        DistanceConvertion(double meters)
        {
            TotalMeters = meters;
        }

        public double TotalMeters { get; }

        public static DistanceConvertion FromMeters(double meters)
        {
            return new DistanceConvertion(meters);
        }
    }
}
