/*
 * Event payload that carries one BeaconManagerErrors code, fixed at construction.
 */
using System;


namespace Plugin.Beacon
{
    public class BeaconManagerErrorEventArgs : EventArgs
    {
		public BeaconManagerErrors ErrorId { get; }


        public BeaconManagerErrorEventArgs(BeaconManagerErrors errorCode)
        {
            ErrorId = errorCode;
        }
    }
}
