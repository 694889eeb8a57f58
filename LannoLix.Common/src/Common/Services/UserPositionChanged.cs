/*
 * Delegate with the usual sender-plus-arguments shape, carrying UserPositionChangedEventArgs.
 */
namespace LannoLix.Common.Services
{
    public delegate void UserPositionChanged(object sender, UserPositionChangedEventArgs args);
}
