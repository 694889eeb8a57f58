using Xamarin.Forms;

namespace LannoLix.Portable
{
    /// <summary>
    /// A page showing one VPLayoutViewModel as a VPLayoutContentView, optionally inside a
    /// FloatingNavigationView (FAB, floating buttons, page action bar). Taps on actions arrive in
    /// OnTapped with the action string.
    /// </summary>
    public class VPLayoutContentPage : ContentPage
    {
        public VPLayoutViewModel ViewModel { get; private set; }

        public VPLayoutContentPage()
        {
        }

        public VPLayoutContentPage(VPLayoutViewModel viewModel, bool floatingNavigation = false)
        {
            ViewModel = viewModel ?? new VPLayoutViewModel();
            // A tap command supplied by the caller is kept.
            if (ViewModel.TapCommand == null)
                ViewModel.TapCommand = new Command(OnTapped);

            Title = ViewModel.Title;
            IconImageSource = ViewModel.Icon;
            BackgroundColor = ViewModel.PageBackgroundColor;
            BindingContext = ViewModel;

            var layoutView = new VPLayoutContentView(ViewModel);
            Content = floatingNavigation ? new FloatingNavigationView(ViewModel, layoutView) : (View)layoutView;
        }

        /// <summary>
        /// Receives the action string of a tapped content action, FAB or page action.
        /// </summary>
        public virtual void OnTapped(object s)
        {
        }
    }
}
