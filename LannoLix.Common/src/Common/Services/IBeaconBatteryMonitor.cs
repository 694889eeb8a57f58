/*
 * Declares a start and stop pair for monitoring, exposing no state or results.
 */
namespace LannoLix.Common.Services
{
    public interface IBeaconBatteryMonitor
    {
        void Start();

        void Stop();
    }
}
