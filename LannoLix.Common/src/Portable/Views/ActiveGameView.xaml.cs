/*
 * Grid-based Xamarin.Forms view whose game view model is kept in BindingContext, letting XAML
 * bindings read it; padding and margin can be set through plain methods.
 */
using LannoLix.Common.Models;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoLix.Portable.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActiveGameView : Grid {

        public void SetPadding(Thickness padding) {
            Padding = padding;
        }

        public void SetMargin(Thickness margin) {
            Margin = margin;
        }

        public ActiveGameView() {
            InitializeComponent();
        }

        public ActiveGameView(GameViewModel model) {
            InitializeComponent();
            ViewModel = model;
        }

        public GameViewModel ViewModel {
            // The as-cast yields null when BindingContext is unset or holds some other type, so
            // callers must check it.
            get { return BindingContext as GameViewModel; }
            set { BindingContext = value; }
        }
	}
}
