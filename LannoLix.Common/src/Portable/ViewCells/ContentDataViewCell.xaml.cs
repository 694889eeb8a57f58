using LannoLix.Common.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoLix.Portable.ViewCells
{
	/// <summary>
	/// This view cell shows content in a card/bar fashion and is entrigely configurable
	/// </summary>
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ContentDataViewCell : ViewCell
	{
		public ContentDataViewCell ()
		{
			InitializeComponent ();

			// Fixed row height keeps recycled cells uniform.
			Height = AppConfigResources.ContentImageListRowHeight;  
		}

		/// <summary>
		/// VERY IMPORTANT: in iOS the binding context is set once, so you need to set all the 
		/// information in the context including the download URL (for the image)
		/// </summary>
		protected override void OnBindingContextChanged ()
		{       
			// Reset this in case our control got reused for another model
			// where images should not be shown
			cachedImage.Source = null;  
			// Rows are recycled, so the height is reset from config on every rebind, overriding
			// the 240 set in XAML.
			this.cachedImage.HeightRequest = AppConfigResources.ContentImageListRowHeight;

			var currentContext = BindingContext as ImageContentModel;
			if (currentContext != null) {
				
				// Set the image. Using something with size set will make it throw an error because we are overriding it
				if (currentContext.DisplayImage != null)
					cachedImage.Source = currentContext.DisplayImage;
				else
					cachedImage.Source = currentContext.ErrorImage;


				// The spinner's own binding context is the cached image, so its color cannot bind
				// to the item and is copied here instead.
				cachedImageLoadingIndicator.Color = currentContext.LoadingColor;
			}

			// Called after the image is set so bindings refresh against the new item.
			base.OnBindingContextChanged ();
		}
	}
}
