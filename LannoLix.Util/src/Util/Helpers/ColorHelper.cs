/*
 * Converts Xamarin.Forms colors to hex strings and picks readable foregrounds, with lightness
 * judged by SharedHelpers.IsLightColor against a luminance threshold of 0.69 by default. Hex input
 * is parsed, its alpha raised to a floor and written back as hex, and
 * ColorValidateHexColorAndAlpha parses that result back into a Color.
 */
using System;
using Forum.Models;
using Xamarin.Forms;

namespace LannoLix.Util.Helpers
{
    public static class ColorHelper
    {

        public static Color GetThemeBasedForegroundColor(this Color backgroundColor)
        {
            // Black on colors judged light, white otherwise, using the default threshold.
            return IsLightColor(backgroundColor) ? Color.Black : Color.White;
        }

        public static bool IsLightColor(Color color, double LuminanceThreshold = 0.69)
        {
            return SharedHelpers.IsLightColor(color.R, color.G, color.B, true, LuminanceThreshold);
        }

        public static string GetHexColorString(this Color color, bool includeAlpha = true)
        {
            // Components in 0..1 are scaled to 0..255 and truncated: 0.5 gives 127, not 128. With
            // alpha the order is #AARRGGBB, so opaque red is #FFFF0000.
            int r = (int) (color.R * 255);
            int g = (int) (color.G * 255);
            int b = (int) (color.B * 255);
            int a = (int) (color.A * 255);
            if (includeAlpha) return String.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", a, r, g, b);
            return String.Format("#{0:X2}{1:X2}{2:X2}", r, g, b);

        }

        public static Color ValidateBackgroundColorContrast(Color Forground, Color Background,
            double LuminanceThreshold = 0.69)
        {
            // Forground is replaced only when both colors are light; two dark colors pass through
            // unchanged.
            if (IsLightColor(Forground, LuminanceThreshold) && IsLightColor(Background, LuminanceThreshold))
                return GetThemeBasedForegroundColor(Background);
            return Forground;
        }

        //Minimum level of opaque color based on rendering platform
        public static Color ColorValidateHexColorAndAlpha(this string colorHexString, Color defaultColor,
            double supportedAlphaThreshold = 0.7)
        {
            return Color.FromHex(HexValidateHexColorAndAlpha(colorHexString, defaultColor, supportedAlphaThreshold));
        }

        //Minimum level of opaque color based on rendering platform
        public static string HexValidateHexColorAndAlpha(this string colorHexString, Color defaultColor,
            double supportedAlphaThreshold = 0.7)
        {
            Color itemColor = defaultColor;

            // Blank input keeps defaultColor. Alpha below the floor is raised to it: #33FF0000 has
            // alpha 0.2, which becomes 0.7, and 0.7 × 255 truncates to 178, giving #B2FF0000.
            if (!string.IsNullOrWhiteSpace(colorHexString))
                itemColor = Color.FromHex(colorHexString);
            if (itemColor.A < supportedAlphaThreshold)
                itemColor = new Color(itemColor.R, itemColor.G, itemColor.B, supportedAlphaThreshold);

            return GetHexColorString(itemColor, true);

        }

        public static Color DefaultPlatformColor()
        {
            // Every platform other than iOS gets the second value.
            if (Device.RuntimePlatform.Equals(Device.iOS))
                return Color.FromHex("#8E8E93");
            return Color.FromHex("#808080");

        }

    }
}
