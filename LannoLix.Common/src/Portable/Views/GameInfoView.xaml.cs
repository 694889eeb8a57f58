/*
 * Grid-based view with compiled XAML that keeps its GameViewModel as the BindingContext, so the
 * markup's bindings read from the model passed to the constructor or set later through ViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LannoLix.Common.Models;

namespace LannoLix.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GameInfoView : Grid
    {
        public void SetPadding(Thickness padding)
        {
            Padding = padding;
        }

        public void SetMargin(Thickness margin)
        {
            Margin = margin;
        }
        public GameInfoView()
        {
            InitializeComponent();
        }

        public GameInfoView(GameViewModel model)
        {
            InitializeComponent();
            ViewModel = model;
        }

        public GameViewModel ViewModel
        {
            // Yields null when no context is set or it is another type.
            get { return BindingContext as GameViewModel; }
            set { BindingContext = value; }
        }
    }
}
