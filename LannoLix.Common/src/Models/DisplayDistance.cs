using Forum.Positioning;

namespace LannoLix.Models
{
    /// <summary>
    /// The measured distance from the user to a display, in metres, as a statistical value over
    /// the samples taken.
    /// </summary>
    public class DisplayDistance
    {
        public DisplayDistance()
        {
        }

        /// <summary>
        /// A single measurement of the given number of metres.
        /// </summary>
        public DisplayDistance(GuideDisplay display, double meters)
        {
            Display = display;
            Distance = new StatisticalValue().Include(meters);
        }

        public GuideDisplay Display { get; set; }

        public StatisticalValue Distance { get; set; }
    }
}
