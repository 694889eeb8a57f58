using System;
using System.Linq;
using Xamarin.Forms;

namespace LannoLix.Util.Helpers
{
    public static class TextHelper
    {
        /// <summary>
        /// Returns the formatted text together with a font size estimated from area: width times
        /// height divided by character count, line height and character width factor, capped at
        /// maxFontSize.
        /// </summary>
        public static Tuple<string, double> CalculateFontSize(string text, double targetHeight, double targetWidth, double maxFontSize, double lineHeight = 1.2, double charWidth = 0.5)
        {
            // Empty or whitespace text returns size 0 with the text unchanged.
            if (string.IsNullOrWhiteSpace(text))
                return new Tuple<string, double>(text, 0);

            // The text is used as a format string whose placeholders {0} to {3} receive
            // lineHeight, charWidth, width and height; literal braces in the text throw
            // FormatException.
            text = string.Format(text, lineHeight, charWidth, targetWidth, targetHeight);
            int nbCharacters = text.Length;

            //Area of a block of text = nbcharacters* fontSize^2 * chi1 * chi2;
            //as the area of a block of text is constrained by the area of the text box
            //the area can serve to determine the fontsize.
            var fontSize = (int)Math.Sqrt((double)(targetWidth * targetHeight) / (double)(nbCharacters * lineHeight * charWidth));

            //number of text lines(n) = TextBoxHeight/(lineHeight*fontSize)
            int nbLines = (int)((double)targetHeight / (lineHeight * fontSize));

            //number of text characters per line(n) = TextBoxWidth/(charWidth*fontSize)
            int nbCharsPerLines = (int)((double)targetWidth / (charWidth * fontSize));

            return new Tuple<string, double>(text, fontSize < maxFontSize ? fontSize : maxFontSize);
        }

        /// <summary>
        /// Cuts at maxLength, then extends up to maxExtended characters to the next period, or else
        /// to a comma, appending "." or "...". With maxExtended of 0 or less the cut is exact and
        /// no ellipsis is added.
        /// </summary>
        public static string ShortenText(this string text, int maxLength, int maxExtended = 30, bool trimLineBreaks = false)
        {
            if (!string.IsNullOrWhiteSpace(text) && trimLineBreaks)
                text = text.Replace("\n", " ");

            //text shortening
            if (text?.Length > maxLength)
            {
                string abreviation = "";
                if (maxExtended > 0)
                {
                    string nextString = text.Substring(maxLength); // text after #maxLength
                    int nextDotIndexAfterMaxLength = nextString.IndexOf(".");

                    // A period at offset 0, right at the cut, is not taken as a sentence break.
                    if (nextDotIndexAfterMaxLength > 0 && !(nextDotIndexAfterMaxLength > maxExtended))
                        abreviation = ".";
                    else
                    {
                        nextDotIndexAfterMaxLength = nextString.IndexOf(",");
                        // When the comma is too far off, the last space of the remainder is tried,
                        // which is accepted only if it also lies within maxExtended.
                        if (nextDotIndexAfterMaxLength > maxExtended)
                            nextDotIndexAfterMaxLength = nextString.LastIndexOf(" ");
                        abreviation = "...";
                    }

                    if (nextDotIndexAfterMaxLength <= maxExtended && nextDotIndexAfterMaxLength > 0)
                    {
                        //including '.' in the result
                        var newLength = maxLength + nextDotIndexAfterMaxLength;
                        // Keeps the extended length inside the text so Substring cannot go past
                        // its end.
                        if (!(newLength > text.Length))
                            maxLength = newLength;
                    }
                }

                text = text.Substring(0, maxLength) + abreviation;
            }
            return text;
        }

        public static string FormatText(string format, object value, string suffix = "", bool concatenate = true)
        {
            string txt = string.Empty;
            // makes format like "Venue {0}" and value 3 so results in "Venue 3"
            if (!string.IsNullOrWhiteSpace(format))
            {
                //replacing ({0}) occurencies inside format with value
                if (format.Contains("{0}") && value != null)
                    txt = string.Format(format, value).Trim();
                else if (concatenate && value != null)
                    txt = string.Format("{0} {1}", format, value).Trim();
                else
                    txt = format.Replace("{0}", "").Trim();
            }
            // The suffix is added only when the result is non-empty and does not already end with
            // it, so calling twice does not double it.
            if (!string.IsNullOrWhiteSpace(txt) && !string.IsNullOrWhiteSpace(suffix) && !txt.EndsWith(suffix))
                txt += suffix;
            return txt;
        }

    }

    /// <summary>
    /// matrix default animation aka library
    /// </summary>
    public enum AnimationType
    {
        Blink = 0,
        Jump = 1,
        NodLeft = 2,
        NodRight = 3,
        FadeOut = 4,
        FadeIn = 5,
        SlideDownIn = 6,
        SlideDownOut = 7,
        SlideUpIn = 8,
        SlideUpOut = 9,
        SlideInLeft = 10,
        SlideOutLeft = 11,

        // Other names the callers use for the animations above.
        NORMAL = Blink,
        RIGHT = NodRight,
        Show = FadeIn,
        Hide = FadeOut,
        SlideInBottom = SlideUpIn,
        SlideOutBottom = SlideDownOut,
        LEFT_FADEIN = SlideInLeft
    }
}
