/*
 * Code-behind for a view cell whose XAML is compiled ahead of time; the constructor only loads
 * that XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using LannoLix.Portable.Views;

namespace LannoLix.Portable.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuSectionViewCell : ViewCell
    {
        public MenuSectionViewCell()
        {
            InitializeComponent();
        }
    }
}
