/*
 * Holds a timed level reading keyed by its Major and Minor pair; equality and hashing ignore Time
 * and Level, so such readings act as duplicates in sets.
 */
namespace Forum.Models.Guide
{
    using System;

    public class BatteryStatus
    {
        public DateTime Time { get; set; }

        public int Major { get; set; }

        public int Minor { get; set; }

        public long Level { get; set; }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as BatteryStatus);
        }

        public bool Equals(BatteryStatus status)
        {
            if (status == null)
            {
                return false;
            }

            return status.Major == this.Major && status.Minor == this.Minor;
        }

        public override int GetHashCode()
        {
            // Hashes only Major and Minor, matching Equals: Major 1, Minor 2 gives (17*23+1)*23+2
            // = 9018.
            int hash = 17;
            hash = (hash * 23) + this.Major.GetHashCode();
            hash = (hash * 23) + this.Minor.GetHashCode();
            return hash;
        }
    }
}
