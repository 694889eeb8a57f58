/*
 * A table or list cell whose layout is defined in its XAML markup, which is compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Plugin.SettingsPage.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimpleTextViewCell : ViewCell
    {
        public SimpleTextViewCell()
        {
            // Builds the views declared in this cell's XAML markup.
            InitializeComponent();
        }
    }
}
