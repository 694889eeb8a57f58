/*
 * Code-behind for a list cell whose layout is defined in compiled XAML.
 */
namespace LannoLix.Portable.ViewCells
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuItemViewCell : ViewCell
    {
        public MenuItemViewCell ()
		{
			// Builds the cell's content from its XAML.
			InitializeComponent ();
		}
    }
}
