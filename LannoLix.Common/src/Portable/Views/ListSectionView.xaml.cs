/*
 * Code-behind for a Grid whose layout and children all come from its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace LannoLix.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListSectionView : Grid
    {
        public ListSectionView()
        {
            // Builds the children declared in the paired XAML into this Grid.
            InitializeComponent();
        }
    }
}
