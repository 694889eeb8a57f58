/*
 * Classifies an ImageSource by its concrete type: file and stream sources count as embedded, while
 * URI sources, null and any other type do not.
 */
using Xamarin.Forms;

namespace LannoLix.Util.Helpers
{
    public static class ImageHelper
    {

        public static bool IsEmbeddedIconSource(this ImageSource source)
        {
            if (source == null)
            {
                return false;
            }
            else if (source is FileImageSource)
            {
                return true;
            }
            else if (source is UriImageSource)
            {
                return false;
            }
            else if (source is StreamImageSource)
            {
                return true;
            }
            return false;
        }


    }
}
