// Stand-in for AltBeaconOrg.BoundBeacon's Identifier, Beacon, Region and BeaconParser: one
// detected beacon, the identifiers it carries and the regions that match it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace AltBeaconOrg.BoundBeacon
{
    /// <summary>A beacon identifier: the bytes it is sent as.</summary>
    public sealed class Identifier : Java.Lang.Object
    {
        readonly byte[] value;

        Identifier(byte[] value)
        {
            this.value = value;
        }

        /// <summary>A UUID with dashes, "0x" hex, a decimal number up to 65535, or plain hex digits.</summary>
        public static Identifier Parse(string stringValue)
        {
            var s = stringValue.Trim();
            if (int.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out var number) && number <= 0xffff)
                return FromInt(number);
            var hex = (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? s.Substring(2) : s).Replace("-", "");
            if (hex.Length == 0 || hex.Length % 2 != 0 || !hex.All(Uri.IsHexDigit))
                throw new ArgumentException("Unable to parse Identifier: " + stringValue);
            return new Identifier(Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray());
        }

        public static Identifier FromInt(int intValue) => new Identifier(new[] { (byte)(intValue >> 8), (byte)intValue });

        public byte[] ToByteArray() => (byte[])value.Clone();

        public int ToInt()
        {
            if (value.Length > 2)
                throw new InvalidOperationException("Only supported for Identifiers of max byte length 2");
            return value.Aggregate(0, (acc, b) => (acc << 8) | b);
        }

        public Java.Util.UUID ToUuid()
        {
            if (value.Length != 16)
                throw new InvalidOperationException("Only Identifiers backed by a byte array with length of exactly 16 can be UUIDs.");
            return new Java.Util.UUID(value);
        }

        public override bool Equals(object obj) => obj is Identifier other && value.SequenceEqual(other.value);

        public override int GetHashCode() => value.Aggregate(17, (h, b) => h * 31 + b);

        public override string ToString() => value.Length == 16 ? ToUuid().ToString() : value.Length <= 2 ? ToInt().ToString() : "0x" + string.Concat(value.Select(b => b.ToString("x2")));
    }

    /// <summary>One beacon as a scan saw it.</summary>
    public class Beacon : Java.Lang.Object
    {
        /// <summary>An iBeacon sending the given identifiers, seen at the given signal strength.</summary>
        public Beacon(string uuid, int major, int minor, int rssi)
        {
            Id1 = Identifier.Parse(uuid);
            Id2 = Identifier.FromInt(major);
            Id3 = Identifier.FromInt(minor);
            Rssi = rssi;
            BeaconTypeCode = 0x0215;
            ServiceUuid = -1;
            TxPower = -59;
            BluetoothAddress = string.Join(":", Id1.ToByteArray().Take(4).Concat(Id2.ToByteArray()).Select(b => b.ToString("X2")));
        }

        public Identifier Id1 { get; }

        public Identifier Id2 { get; }

        public Identifier Id3 { get; }

        public int ServiceUuid { get; }

        public int BeaconTypeCode { get; }

        public IList<Java.Lang.Long> ExtraDataFields { get; } = new List<Java.Lang.Long>();

        public int Rssi { get; }

        public int TxPower { get; }

        /// <summary>Metres, by the log-distance path-loss model (exponent 2) from the 1 m power and the signal strength.</summary>
        public double Distance => Math.Pow(10, (TxPower - Rssi) / 20.0);

        public string BluetoothAddress { get; }
    }

    public class Region : Java.Lang.Object
    {
        public Region(string uniqueId, Identifier id1, Identifier id2, Identifier id3)
        {
            UniqueId = uniqueId ?? throw new ArgumentNullException(nameof(uniqueId));
            Id1 = id1;
            Id2 = id2;
            Id3 = id3;
        }

        public string UniqueId { get; }

        public Identifier Id1 { get; }

        public Identifier Id2 { get; }

        public Identifier Id3 { get; }

        /// <summary>Every identifier the region sets must equal the beacon's.</summary>
        public bool MatchesBeacon(Beacon beacon)
        {
            return (Id1 == null || Id1.Equals(beacon.Id1)) && (Id2 == null || Id2.Equals(beacon.Id2)) && (Id3 == null || Id3.Equals(beacon.Id3));
        }

        public override bool Equals(object obj) => obj is Region other && other.UniqueId == UniqueId;

        public override int GetHashCode() => UniqueId.GetHashCode();

        public override string ToString() => $"id1: {Id1} id2: {Id2} id3: {Id3}";
    }

    /// <summary>A beacon layout; the manager reports only beacons whose type code a registered layout matches ("m:2-3=0215" for iBeacon).</summary>
    public class BeaconParser : Java.Lang.Object
    {
        public string Layout { get; private set; }

        public BeaconParser SetBeaconLayout(string beaconLayout)
        {
            Layout = beaconLayout;
            return this;
        }

        internal bool Matches(Beacon beacon)
        {
            return Layout != null && !Layout.StartsWith("x,") && Layout.Split(',').Any(p => p.StartsWith("m:") && p.EndsWith("=" + beacon.BeaconTypeCode.ToString("x4")));
        }
    }

    public class BleNotAvailableException : Exception
    {
        public BleNotAvailableException(string message) : base(message)
        {
        }
    }
}
