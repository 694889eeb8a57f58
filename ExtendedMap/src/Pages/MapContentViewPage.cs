using ExtendedMap.Views;
using Xamarin.Forms;

namespace ExtendedMap.Pages
{
    /// <summary>
    /// A page that shows a MapContentView with the default map options.
    /// </summary>
    public class MapContentViewPage : ContentPage
    {
        public MapContentViewPage()
        {
            Content = new MapContentView();
        }
    }
}
