// Stand-in for Rox.VideoRenderer (Rox.Xamarin.Video's Android renderer): the app only creates one so
// the linker keeps it; the headless host draws no video.
namespace Rox
{
    public class VideoRenderer
    {
    }
}
