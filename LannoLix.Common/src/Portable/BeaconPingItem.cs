/*
 * Describes one sighting of a beacon: its identifiers, signal readings, proximity and display
 * data, with defaults for title, image and timestamp set at construction. Identity is the key
 * Uuid_Major_Minor. Equality and hashing both use it and ignore the signal fields, so hashed
 * collections treat repeated pings from one beacon as a single item.
 */
using System;
using Xamarin.Forms;

namespace LannoLix.Portable
{
    public class BeaconPingItem
    {
        public BeaconPingItem()
        {
            ProximityIndex = 4;
            // Stamped in UTC at construction, not taken from the ping itself.
            DateCreated = DateTime.UtcNow;
            Title = "Beacon";
            Image = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_NEARBY_POINT);
        }

        /// <summary>
        /// id in database
        /// </summary>
        public int ID { get; set; }

		public System.DateTime DateCreated { get; set; }

		public string Platform { get; set; }

		public string Description { get; set; }

		public string Uuid { get; set; }

		public ushort Major { get; set; }

		public ushort Minor { get; set; }

		public int Rssi { get; set; }

		public int MeasuredPower { get; set; }

		public double Accuracy { get; set; }

		public string Proximity { get; set; }

		public Xamarin.Forms.ImageSource Image { get; set; }

		public int ProximityIndex { get; set; }

		public BeaconPingType Type { get; set; }

        public string MacAddress { get; set; }

        public string Link { get; set; }

        public string Title { get; set; }

        public override string ToString()
        {
            // Uuid "abc" with Major 1 and Minor 2 gives "abc_1_2". A null Uuid interpolates as
            // empty, giving "_1_2".
            return $"{Uuid}_{Major}_{Minor}";
        }

        /// <summary>
        /// Two pings are of the same beacon when their identity keys (see ToString) are equal.
        /// </summary>
        public override bool Equals(object obj) => obj is BeaconPingItem other && other.ToString() == ToString();

        /// <summary>
        /// Uses the same key as Equals so the two stay consistent. Because Uuid, Major and Minor
        /// are settable, changing them after the item is placed in a hashed collection makes it
        /// unfindable there.
        /// </summary>
        public override int GetHashCode() => ToString().GetHashCode();
	}
}
