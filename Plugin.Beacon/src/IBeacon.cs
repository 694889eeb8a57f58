/*
 * Proximity buckets plus the beacon reading that managers return. Every member is read-only except
 * BatteryMillivolts, which a consumer may set after the beacon is built.
 */
using System;

namespace Plugin.Beacon
{
    public enum Proximity
    {
        Unknown,
        Immediate,
        Near,
        Far
    }


    public interface IBeacon
    {
        Proximity Proximity { get; }
        ushort Minor { get; }
        ushort Major { get; }
        string Uuid { get; }
        int Rssi { get; }
        int MeasuredPower { get; }
        double Accuracy { get; }
        string MacAddress { get; }
        DateTime LastPing { get; }

        long? BatteryMillivolts { get; set; }
    }
}
