using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;

namespace Plugin.SettingsPage.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImageViewCell : ViewCell
	{



		public ImageViewCell()
		{
			this.InitializeComponent();

	
		}

		/// <summary>
		/// Non-string values are ignored here.
		/// </summary>
		internal void SetImage(object value)
		{
			if( value is string )
			{
				var path = value as string;
				// Strings starting with "http" are left to the XAML binding of Source to Value;
				// only other strings are treated as embedded resource paths.
				if( !path.StartsWith("http") )
				{
					var imgSrc = ImageSource.FromResource(path);
					if (imgSrc != null)
						Image.Source = imgSrc;
				}
					
			}
		}
	}
}
