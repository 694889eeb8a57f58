/*
 * Extends the empty-state model with a background image string and a background color held as a
 * hex string, both stored through the base SetProperty.
 */
using LannoLix.Util.Helpers;
using Xamarin.Forms;

namespace LannoLix.Common.Models
{
    public class LoadingPageModel : EmptyModel
    {
        private string backgroundImage = string.Empty;
        /// <summary>
        /// Starts as the hex form of transparent, the same color passed when validating new values.
        /// </summary>
        private string backgroundImageColor = ColorHelper.GetHexColorString(Color.Transparent, true);

        public LoadingPageModel(EmptyType type) : base(type)
        {
        }

        public string BackgroundImage
        {
            get { return backgroundImage; }
            set
            {
                SetProperty(ref backgroundImage, value);
            }
        }

        public string BackgroundImageColor
        {
            get { return backgroundImageColor; }
            set
            {
                // Stores the result of HexValidateHexColorAndAlpha with Color.Transparent, not the
                // raw assigned string.
                string colorValue = value.HexValidateHexColorAndAlpha(Color.Transparent);
                SetProperty(ref backgroundImageColor, colorValue);
            }
        }
    }
}
