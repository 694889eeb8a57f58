/*
 * Nine result codes; OK is listed first, so it has value 0 and is the enum's default.
 */
namespace LannoLix.Common.Data
{
    public enum LannoLixStatus
    {
        OK,
        ConnectionTimeout,
        NoConnection,
        NotReachable,
        MissingBeaconManager,
        RequestFailed,
        RequestCanceled,
        JsonParsingFailed,
        WebContentError,
    }
}
