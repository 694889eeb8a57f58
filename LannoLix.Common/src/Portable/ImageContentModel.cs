/*
 * Card model for an image, with an optional content icon, colors and margins used by its view. The
 * display image URL is rewritten for a given size by GuideContentHelper. The icon tint is derived
 * from TextFrameColor, so TextFrameColor and ContentIcon must be set before SetIconTransformations
 * is called. Both setter methods return the same instance so they can be chained.
 */
using System.Collections.Generic;
using LannoLix.Common.BeaconGuide.Helpers;
using LannoLix.Common.Resources;
using LannoLix.Util.Helpers;
using FFImageLoading.Work;
using FFImageLoading.Transformations;
using Xamarin.Forms;

namespace LannoLix.Portable
{
    public class ImageContentModel : BaseModel
    {
        public ImageContentModel()
        {
        }

        /// <summary>
        /// A card whose display image is the given url sized for the given screen size.
        /// </summary>
        public ImageContentModel(double imageSize, string imageUrl)
        {
            SetDisplayImageSizeParams(imageSize, imageUrl);
        }

        public ImageSource DisplayImage { get; set; }
        public ImageSource ErrorImage { get; set; }
        public ImageSource ContentIcon { get; set; }

        public List<ITransformation> IconTransformations { get; set; }

        public bool ShowContentIcon
        {
            get { return ContentIcon != null; }
            // Assigning false clears the icon; assigning true does nothing, so the icon only
            // becomes visible by assigning ContentIcon.
            set { if(!value) ContentIcon = null; }
        }

		public int ContentIconSize { get; set; }

		public Thickness ContentIconMargin { get; set; }

		public Thickness TitleBoxPadding { get; set; }

		public Thickness TextMargin { get; set; }

        public bool ShowDescription
        {
            // Based on the Description inherited from the base model.
            get { return !string.IsNullOrWhiteSpace(Description); }
        }

        public string LoadingMessage { get; set; }
        public Color TextFrameColor { get; set; }
        public Color TextColor2 { get; set; }
        public Color BackgroundColor { get; set; }

        public ImageContentModel SetDisplayImageSizeParams(double imageSize, string imageUrl, bool preload = false)
        {
            // Replaces any existing DisplayImage; the preload flag is passed straight through to
            // the helper.
            DisplayImage = GuideContentHelper.UpdateImageUrlSizeParams(imageSize, imageUrl, preload);
            return this;
        }

		public ImageContentModel SetIconTransformations()
		{
			// Only embedded icon sources are tinted; for any other icon, IconTransformations keeps
			// its previous value, which may be null.
			if (ImageHelper.IsEmbeddedIconSource(ContentIcon))
			{
				try
				{
					//https://github.com/luberda-molinet/FFImageLoading/wiki/Recipes#white-or-black-icon-using-tinttransformation
					var tinColor = ColorHelper.GetThemeBasedForegroundColor(TextFrameColor);

					// Builds a solid-color tint from the theme foreground color for
					// TextFrameColor. If the color lookup throws, the exception is swallowed and
					// IconTransformations stays unchanged.
					IconTransformations = new List<ITransformation>() {
						new TintTransformation {
							HexColor = ColorHelper.GetHexColorString(tinColor, false),
							EnableSolidColor = true
						}
					};
				}
				catch
				{
				}
			}
            return this;
		}
    }
}
