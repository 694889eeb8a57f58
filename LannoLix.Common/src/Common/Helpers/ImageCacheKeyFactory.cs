/*
 * Builds FFImageLoading cache keys from the image source plus, when bound to GuideDisplayContent,
 * its symbol id, so the same image shown with different symbols is cached under separate keys.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace LannoLix.Common.Helpers
{
	internal class ImageCacheKeyFactory : ICacheKeyFactory
	{
		public string GetKey(ImageSource imageSource, object bindingContext)
		{
			// A null source gets no key.
			if (imageSource == null)
				return null;

			string ExtraKey = string.Empty;
			if (bindingContext is LannoLix.Models.GuideDisplayContent)
			{
				var ContentBind = bindingContext as LannoLix.Models.GuideDisplayContent;
				ExtraKey = ContentBind.Symbol?.Id.ToString();
			}


			var uriImage = imageSource as UriImageSource;
			if (uriImage != null)
				return $"{uriImage.Uri}+myCustomUriSuffix+{ExtraKey}";

			var fileImage = imageSource as FileImageSource;
			if (fileImage != null)
				return $"{fileImage.File}+myCustomFileSuffix+{ExtraKey}";

			var streamImage = imageSource as StreamImageSource;
			// Stream sources are keyed by the hash code of their Stream value; any other source
			// type throws NotImplementedException.
			if (streamImage != null)
				return $"{streamImage.Stream.GetHashCode()}+myCustomStreamSuffix+{ExtraKey}";

			throw new NotImplementedException("ImageSource type not supported");
		}
	}
}
