/*
 * Shares either an install link for the app or a server-registered link to a piece of guide
 * content through the share plugin. ShareContent first posts the content, device and page to the
 * server. It shares a link built from the id in the response. If that fails, it can fall back to
 * ShareApp with descriptive text. Both methods read the stored base URL, append a trailing slash,
 * and return false when sharing is unsupported or no base URL is set. Both also use the same
 * tablet-only popover anchor.
 */
using LannoLix.Common;
using Xamarin.Forms;
using Plugin.Share;
using Plugin.Share.Abstractions;
using System.Threading.Tasks;
using System.Threading;
using System;
using LannoLix.Common.Data.Queries;
using LannoLix.Common.Data.Commands;
using LannoLix.Common.Resources;
using LannoLix.Models;
using LannoLix.Util.Helpers;
using Forum.Models;

namespace LannoLix.Common.Helpers
{
    public static class ShareHelper
    {
        internal static async Task<bool> ShareApp(
            string appName,
            string text,
            string shareAppPickerTitle = ""
        )
        {
            // A blank app name is rejected up front, so fallback calls from ShareContent also fail
            // when appName is blank.
            if (!CrossShare.IsSupported || string.IsNullOrWhiteSpace(appName))
                return false;

            var baseurl = Settings.GetStringValue(Constants.BASE_URL_KEY, "");
            if (!string.IsNullOrWhiteSpace(baseurl)) {
                if (!baseurl.EndsWith("/"))
                    baseurl += "/";

                var shareTitle = appName;
                var shareText = text;
                // When the text equals the app name (ignoring case), the title is cleared so the
                // name appears only once in the message.
                if (!string.IsNullOrWhiteSpace(shareText) && shareText.Equals(shareTitle, System.StringComparison.OrdinalIgnoreCase))
                    shareTitle = "";
                // The share URL is the normalized base URL followed by "installapp"; for example,
                // a base of "…/api" becomes "…/api/installapp".
                var shareUrl = baseurl + "installapp";
                // A caller-supplied picker title is kept as given. Only a blank one becomes
                // "Share: <app name>".
                if (string.IsNullOrWhiteSpace(shareAppPickerTitle))
                    shareAppPickerTitle = TextRes.Label_Action_Item_Share + ": " + appName;

                return await CrossShare.Current.Share(
                    new ShareMessage {
                        Title = shareTitle,
                        Text = shareText,
                        Url = shareUrl
                    },
                    new ShareOptions {
                        ChooserTitle = shareAppPickerTitle,
                        PopoverAnchorRectangle = IOSShareDialogAnchorRectangle()
                    }
                );
            }

            return false;
        }

        /// <summary>
        /// The token is checked before and after the server call, and cancellation at either point
        /// returns false without sharing. fallbackOnAppShare controls whether a failed registration
        /// still shares app text.
        /// </summary>
        internal static async Task<bool> ShareContent(
            string appName,
            GuideDisplayContent guideContent,
            AppPage pageType,
            CancellationToken token,
            string shareAppPickerTitle = "",
            string shareTextPrefix = "",
            bool fallbackOnAppShare = true
        )
        {
            if (!CrossShare.IsSupported || guideContent == null || token.IsCancellationRequested)
                return false;

            var baseurl = Settings.GetStringValue(Constants.BASE_URL_KEY, "");
            if (!string.IsNullOrWhiteSpace(baseurl)) {
                if (!baseurl.EndsWith("/"))
                    baseurl += "/";

                // Post data to server
                var apiWebRequest = new ForumWebApiRequest("api/Client/AddSharedLinkToContent", RequestMethod.POST)
                                        .SetPostData(new UpdateSharedContentCommand {
                                            ClientId = new Guid(Settings.DeviceId),
                                            Test = LannoLixImpl.IsAppInTestMode,
                                            AppPage = pageType,
                                            ContentId = guideContent.ContentId
                                        }.ToHttpContent());
                // The web call's result is passed through DisplayStatusDialogAsync. The Success
                // and Data values that come back decide between sharing the content link and
                // falling back.
                var response = await LannoLixImpl.DisplayStatusDialogAsync(
                                   await LannoLixImpl.CallWebApiRequest<object>(apiWebRequest.ToHttpRequest(), token, true)
                               );
              
                if (token.IsCancellationRequested)
                    return false;
                
                // The picker title gets the trimmed content title appended to either the caller's
                // title or the localized "Share" label.
                if (string.IsNullOrWhiteSpace(shareAppPickerTitle))
                    shareAppPickerTitle = TextRes.Label_Action_Item_Share ?? "";
                if (!string.IsNullOrWhiteSpace(guideContent?.Title))
                    shareAppPickerTitle += " " + guideContent?.Title.Trim();
                
                if (response.Success && response.Data != null) {
                    // The response is a JSON object; a missing id gives an empty query value.
                    var result = response.Data as Newtonsoft.Json.Linq.JObject;
                    // The shared URL points at GetSharedContent with the server-issued id, so the
                    // link depends on the earlier POST succeeding.
                    return await CrossShare.Current.Share(
                        new ShareMessage {
                            Text = string.Format(TextRes.Text_Action_Share_Content, appName),
                            Url = string.Format("{0}{1}", baseurl, string.Format("api/Client/GetSharedContent?id={0}", result?["id"]))
                        },
                        new ShareOptions {
                            ChooserTitle = shareAppPickerTitle,
                            PopoverAnchorRectangle = IOSShareDialogAnchorRectangle()
                        }
                    );
                } 
                else if (fallbackOnAppShare) {
                    // Fallback text starts as the formatted share sentence, or the prefix when one
                    // is given. For example, prefix "Look", title "Park" and description "Open
                    // daily" become "Look: Park, Open daily". The description is skipped when it
                    // equals the title.
                    var shareText = string.Format(TextRes.Text_Action_Share_Content, appName);
                    if (!string.IsNullOrWhiteSpace(shareTextPrefix))
                        shareText = shareTextPrefix;
                    if (!string.IsNullOrWhiteSpace(guideContent?.Title))
                        shareText += ": " + guideContent?.Title.Trim();
                    if (!string.IsNullOrWhiteSpace(guideContent?.Description) && !guideContent.Description.Equals(guideContent?.Title, System.StringComparison.OrdinalIgnoreCase))
                        shareText += ", " + guideContent?.Description.Trim();
                    // The picker title is already non-blank here, so ShareApp keeps it instead of
                    // building its own.
                    return await ShareApp(appName, shareText, shareAppPickerTitle);
                }
            }
            return false;
        }
        
        /// <summary>
        /// ShareRectangle used for positioning the iOS popup view...
        /// </summary>
        static ShareRectangle IOSShareDialogAnchorRectangle()
        {
            // Phones get null. Tablets anchor a zero-size rectangle at the horizontal center, 72
            // units above the bottom edge. The screen size is first converted to density units
            // when density is positive. For example, 1536×2048 at density 2 gives (384, 952).
            if (Device.Idiom == TargetIdiom.Tablet) {
                var screenDpSize = DependencyService.Get<IAppDependencyService>(DependencyFetchTarget.GlobalInstance).ScreenInfo;
                double sizeX = screenDpSize.Width;
                double sizeY = screenDpSize.Height;
                double density = screenDpSize.Density;
                if (density > 0) {
                    sizeX /= density;
                    sizeY /= density;
                }
                return new ShareRectangle(sizeX / 2, sizeY - 72.0, 0.0, 0.0);
            }
            return null;
        }
    }
}
