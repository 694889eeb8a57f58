/*
 * A Xamarin.Forms view cell whose layout is declared in XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace LannoLix.Portable.ViewCells {
	[global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
	public partial class GameTaskViewCell : global::Xamarin.Forms.ViewCell {
		public GameTaskViewCell ()
		{
			// Builds the XAML-declared content; without this call the cell stays empty.
			InitializeComponent ();
		}
	}
}
