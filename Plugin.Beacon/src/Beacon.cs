/*
 * Wraps one AltBeacon library beacon as an IBeacon. The constructor sets Major, Minor and
 * IsiBeacon, and sometimes BatteryMillivolts, from the raw identifiers. Frames with service
 * identifier 0xfeaa and type code 0 read their numbers from the bytes of Id2. Every other frame is
 * treated as an iBeacon, with Major and Minor taken from Id2 and Id3. The remaining properties
 * read through to the wrapped beacon on each access, except Proximity, which is always Immediate.
 */
using System;
using System.Linq;
using AltBeaconOrg.BoundBeacon;

namespace Plugin.Beacon
{
    public class Beacon : IBeacon
    {
        readonly global::AltBeaconOrg.BoundBeacon.Beacon beacon;
        public string Description; 
        public Beacon(global::AltBeaconOrg.BoundBeacon.Beacon beacon, DateTime ping)
        {
            this.beacon = beacon;
            LastPing = ping;

            if (beacon.ServiceUuid == 0xfeaa)
            {
                if (beacon.BeaconTypeCode == 0x00) //this is Eddystone (google)
                {
                    // Reversing the bytes and then reading little-endian makes the last four bytes
                    // of Id2 read big-endian: trailing bytes 12 34 56 78 give Major 0x1234 and
                    // Minor 0x5678 on a little-endian device.
                    var dp = beacon.Id2.ToByteArray().Reverse().ToArray();
                    Major = BitConverter.ToUInt16(dp, 2); //Instance
                    Minor = BitConverter.ToUInt16(dp, 0);


                    if (Major == 69 && Minor >= 34643)
                    {
                        var convertedmu2 = BitConverter.ToUInt32(dp, 0);
                        var combine = UInt32.Parse(convertedmu2.ToString("X12"));

                        Minor = (ushort) (combine & 0xffff); //Instance
                        Major = (ushort) ((combine >> 16) & 0xffff); //Namespace
                    }

                    if (beacon.ExtraDataFields.Count > 0) //hit only off TLM beacon frames
                    {
                        BatteryMillivolts = beacon.ExtraDataFields[1].LongValue();
                    }
                }
            }
            else
            {
                //This is a iBeacon
                IsiBeacon = true;

                Major = (ushort)beacon.Id2.ToInt();
                Minor = (ushort)beacon.Id3.ToInt();
            }
        }

        public string Uuid => beacon.Id1.ToUuid().ToString();
     
        public ushort Major { get; private set; } 

        public ushort Minor { get; private set; }

        public Proximity Proximity => Proximity.Immediate;

        public DateTime LastPing { get; set; }
        public bool IsiBeacon { get; private set; }

        public int Rssi => beacon.Rssi;

        public int MeasuredPower => beacon.TxPower;

        public double Accuracy => beacon.Distance;

        public string MacAddress => beacon.BluetoothAddress;

        public long? BatteryMillivolts { get; set; }
    }
}
