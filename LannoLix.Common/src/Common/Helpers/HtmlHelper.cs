/*
 * Wraps HTML fragments in a page template and pulls a hex colour out of inline style text.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using LannoLix.Common.Resources;

namespace LannoLix.Common.Helpers
{
	public static class HtmlHelper
	{
		public static string PrepareForView(string htmlContent)
		{
			// Content that already contains a closing html tag is returned as it is; anything else
			// is placed at the template's "{0}".
			if (htmlContent.Contains("</html>")) return htmlContent;
			return HtmlStyleRes.HTML_PAGE.Replace("{0}", htmlContent);
		}

		public static Color ExtractHtmlColor(this string htmlContent, string colorTag = "background-color:")
		{
			try
			{
				if (htmlContent.Contains(colorTag))
				{
					var p1 = htmlContent.IndexOf(colorTag) + colorTag.Length;
					if (p1 > 0)
					{
						// Only ten characters after the tag are searched for ";":
						// "background-color: #FF0000;" yields "#FF0000", while longer values,
						// names like "red" or any error fall back to white.
						var col = htmlContent.Substring(p1, Math.Min(10, htmlContent.Length - p1));
						var p2 = col.IndexOf(";");
						if (p2 > 0)
						{
							var coltext = col.Substring(0, p2).Trim();

							if (coltext.StartsWith("#")) return Color.FromHex(coltext);

						}
					}
				}
			}
			catch { }
			return Color.White;
		}
	}
}
