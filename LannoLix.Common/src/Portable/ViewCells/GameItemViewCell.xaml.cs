/*
 * Shows one game in a list cell, resizing and refilling its image and loading indicator from each
 * new game view model it is bound to.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LannoLix.Common.Models;

namespace LannoLix.Portable.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GameItemViewCell : ViewCell
    {
        public GameItemViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // Only a GameViewModel is applied; a null or other binding context leaves the views
            // unchanged.
            if (cachedImage != null && BindingContext is GameViewModel viewModel)
            {
                cachedImage.Source = null;
                cachedImage.HeightRequest = viewModel.ViewHeight;
                cachedImage.DownsampleHeight = viewModel.ViewHeight;

                // Falls back to the error image when there is no display image.
                if (viewModel.DisplayImage != null) cachedImage.Source = viewModel.DisplayImage;
                else cachedImage.Source = viewModel.ErrorImage;

                cachedImageLoadingIndicator.Color = viewModel.LoadingColor;
            }

            base.OnBindingContextChanged();
        }
    }
}
