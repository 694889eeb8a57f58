/*
 * Declares a position source that raises four events: nearest display, distances, status, and
 * nearby beacon range. Callers set display positions, call Start and Stop, and read
 * NearestDisplay. They can also check whether Bluetooth, GPS and location services are enabled.
 */
using Forum.Models.Guide;
using LannoLix.Models;

namespace LannoLix.Common.Services
{
    public interface IPositionManager
    {
        event NearestDisplayChangedEvent DisplayChanged;

        event DisplayDistancesChanged DistancesChanged;

        event PositionManagerStatusChanged StatusChanged;

        event NearbyBeaconRangeChanged NearbyBeaconRangeChanged;

        void SetDisplayPositionsFromConfig(bool hasMap);

        /// <summary>
        /// DisplayMap defaults to null, so UpdateDisplayPositions() may be called with no argument.
        /// </summary>
        void UpdateDisplayPositions(DisplayMap DisplayMap = null);

        void Start();

        void Stop();
      /// <summary>
      /// Raises the status changed event.
      /// </summary>
      void OnStatusChanged(PositionManagerStatusType statusType, string statusLogMessage);

      void TriggerGeofenceDisplay();

      GuideDisplay NearestDisplay { get; }

      bool IsBluetoothEnabled();

      bool IsGPSLocationEnabled();

      bool IsLocationServiceEnabled();

      void BeaconMajor(int? major);

      void GeoLocationAccuracy(int accuracyInMeters);

      void UpdateUserPosition(bool followUser);
   }
}
