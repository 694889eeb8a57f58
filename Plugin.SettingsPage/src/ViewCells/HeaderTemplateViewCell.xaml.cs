/*
 * Code-behind for the cell used as each group header; it only loads its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Plugin.SettingsPage.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HeaderTemplateViewCell : ViewCell
    {
		public HeaderTemplateViewCell ()
		{
			InitializeComponent ();
		}
    }
}
