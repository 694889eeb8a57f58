/*
 * Static helpers for the beacon guide. They request exhibition items from the web API and pick the
 * content that matches a language and audience. They run the language and audience selection
 * popups, store each choice in Settings and stop the active game when the choice changes.
 * ToogleGamePlay starts or stops a game behind a confirmation dialog that a checkbox can switch
 * off. Other helpers build map spans around the venue and its location displays, match beacons and
 * GPS locations to display ids, and rewrite image URL query strings for sizing and preloading.
 * Most state lives in LannoLixImpl statics and in Settings entries keyed through
 * ConfigPreferenceKey.
 */
using ExtendedMap.Helpers;
using LannoLix.Common.Data;
using LannoLix.Common.Data.Queries;
using LannoLix.Common.Helpers;
using LannoLix.Common.Models;
using LannoLix.Common.Resources;
using LannoLix.Models;
using Forum.Models;
using Forum.Models.GameApi;
using Forum.Models.Guide;
using LannoLix.Portable;
using LannoLix.Util.Helpers;
using Plugin.Beacon;
using Plugin.Geolocator.Abstractions;
using Popups.Models;
using Popups.Pages;
using Popups.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using static Plugin.Geolocator.Abstractions.GeolocatorUtils;
using Constants = LannoLix.Common.Helpers.Constants;
using Position = Xamarin.Forms.Maps.Position;
using DisplayType = Forum.Models.DisplayType;
using Beacon = Forum.Models.Guide.Beacon;
using Page = Xamarin.Forms.Page;

namespace LannoLix.Common.BeaconGuide.Helpers
{
    public static class GuideContentHelper
    {
        #region Private Static Properties

        /// <summary>
        /// While this flag is true, ShowAllContentLanguagesDialog returns false instead of opening
        /// a second popup. It is set just before the popup is awaited and cleared after it returns.
        /// </summary>
        static bool IsPopupListLanguageSelectionDisplayed = false;
        /// <summary>
        /// This is the audience counterpart of the flag above and guards
        /// ShowAllContentAudienceDialog in the same way.
        /// </summary>
        static bool IsPopupListAudienceSelectionDisplayed = false;

        #endregion Private Static Properties

        #region Public Static Methods

        /// <summary>
        /// Builds a GetExhibitionItemQuery and sends it through the web API manager. Missing device
        /// parameters are filled in from Settings and the screen info. Exceptions from the request
        /// are not caught here; GetExhibitionItemContent catches them.
        /// </summary>
        public static async Task<ForumWebApiResponse> GetGuideDisplayExhibitionItem(int guideDisplayId, int? langId, int? audId = null, string deviceLanguageCode = null, string deviceBackgroundColor = null, double? deviceScreenHeight = null, double? deviceScreenWidth = null)
        {
            var ScreenInfo = DependencyService.Get<IAppDependencyService>().ScreenInfo;
            #region Check and add default values

            // Blank or null language codes fall back to the stored device language code.
            if (string.IsNullOrWhiteSpace(deviceLanguageCode))
                deviceLanguageCode = Settings.DeviceLanguageSelectedIsoCode;

            // When no background color is given, the fixed color string below is sent.
            if (string.IsNullOrWhiteSpace(deviceBackgroundColor))
                deviceBackgroundColor = "#00000000";

            // Screen height is filled in only when the platform reports a positive value.
            // Otherwise it stays null and the query carries no height.
            if (!deviceScreenHeight.HasValue && ScreenInfo.Height > 0)
                deviceScreenHeight = ScreenInfo.Height;

            // Width follows the same rule as height.
            if (!deviceScreenWidth.HasValue && ScreenInfo.Width > 0)
                deviceScreenWidth = ScreenInfo.Width;

            #endregion Check and add default values

            var query = new GetExhibitionItemQuery
            {
                ClientId = new Guid(Settings.DeviceId),
                Test = LannoLixImpl.IsAppInTestMode,
                DisplayId = guideDisplayId,
                VenueId = LannoLixImpl.CurrentAppConfig?.Id,
                LanguageId = langId,
                AudienceId = audId,
                DeviceLanguageCode = deviceLanguageCode,
                DeviceBackgroundColor = deviceBackgroundColor,
                DeviceScreenHeight = deviceScreenHeight,
                DeviceScreenWidth = deviceScreenWidth
            };
            return await LannoLixImpl.GetWebApiManager().GetExhibitionItem(query);
        }

        /// <summary>
        /// Picks a single Content by language first, then by audience. Returns null when the item
        /// has no contents or nothing matches the language. For example, with contents {lang 1/aud
        /// 2, lang 1/aud null}, langId 1 and audId 3 finds no audience 3 and returns the aud-null
        /// entry. The same call with audId 2 returns the first entry.
        /// </summary>
        public static Content GetGuideDisplayContent(ExhibitionItem DisplayedItem, int langId, int? audId = null)
        {
            if (DisplayedItem?.Contents == null)
                return null;

            IEnumerable<Content> contentSel = DisplayedItem.Contents.Where(x => x.LanguageId == langId);

            if (!contentSel.Any())
                return null;

            Content content;
            // When an audience is requested, an exact audience match wins and the audience-neutral
            // content is the fallback.
            if (audId.HasValue)
            {
                content = contentSel.FirstOrDefault(c => audId.Equals(c.AudienceId));

                if (content == null)
                {
                    content = contentSel.FirstOrDefault(c => c.AudienceId == null);
                }
            }
            else
            {
                // Without an audience, only audience-neutral content qualifies, so
                // language-matched content that has an audience yields null.
                content = contentSel.FirstOrDefault(c => c.AudienceId == null);
            }

            return content;
        }

        /// <summary>
        /// Decides whether the tap starts or stops a game, asks for confirmation unless that dialog
        /// is switched off, and then calls GameHelper. Returns the GameHelper result, or null for a
        /// null game or a cancelled dialog.
        /// </summary>
        internal static async Task<object> ToogleGamePlay(Game game)
        {
            object toggleGameResult = null;
            // The start-dialog key is the default. The pause branch swaps in the stop-dialog key,
            // so the start and stop dialogs each keep their own "do not show again" preference.
            string toogleGamePlayDialogKey = LannoLixImpl.ConfigPreferenceKey("ToogleGameplayStartDialogKey");

            if (game == null)
                return toggleGameResult;

            string action = TextRes.Label_OK;
            string title = TextRes.Dialog_Games_TITLE;
            string subtitle = game.LongTitle;
            string message = string.Empty;
            bool startGame = false;

            // With no active game, the tapped game is started.
            if (LannoLixImpl.ActiveGame == null)
            {
                action = TextRes.Label_Action_Item_Play;
                title = action + ": " + game.ShortTitle;
                message = TextRes.game_start_info + "\n\n" + TextRes.game_start_info_help;
                startGame = true;
            }
            else if (game.Id == LannoLixImpl.ActiveGame.Id)
            {
                // Tapping the game that is already active pauses it, so startGame stays false and
                // StopGame runs later.
                action = TextRes.Label_Action_Item_Pause;
                title = action + ": " + game.ShortTitle;
                message = TextRes.game_stop_info_warning ?? "";
                toogleGamePlayDialogKey = LannoLixImpl.ConfigPreferenceKey("ToogleGameplayStopDialogKey");
            }
            else
            {
                // Tapping a different game while another one is active starts the tapped game.
                startGame = true;
                action = TextRes.Label_Action_Item_Play;
                title = action + ": " + game.ShortTitle;

                // This branch only runs with an active game, so the message puts the warning text
                // between the start info and the help text.
                if (LannoLixImpl.ActiveGame != null)
                    message = TextRes.game_start_info + "\n\n" + TextRes.game_start_info_warning + "\n\n" + TextRes.game_start_info_help;
                else
                    message = TextRes.game_start_info + "\n\n" + TextRes.game_start_info_help;
            }

            // The checkbox callback receives a popup key and the checked state and writes the
            // inverted state to Settings.
            var dialog = DialogUtils.CreateAlertDialog(title, message, action, TextRes.Label_CANCEL, "", subtitle)
                           .SetCheckbox(TextRes.do_not_show_again,
                                        EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_TASK_DONE),
                                        EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_TASK_UNDONE),
                                        OnDialogCheckBoxCallback);

            // PopupKey names the Settings entry that the display check below and the cancel branch
            // both use.
            dialog.PopupKey = toogleGamePlayDialogKey;

            // Starts as Neutral, so when the dialog is switched off and never shown, the game
            // action still runs.
            var result = SelectionType.Neutral;

            // The preference defaults to true, so the dialog shows until the user opts out.
            if (Settings.GetBoolValue(toogleGamePlayDialogKey, true))
                result = await DialogUtils.DisplayAlert(dialog);

            // Neutral (dialog switched off) or the action button, passed as the dialog's first
            // (positive) button, runs the game action; Cancel or dismissing shows it again.
            if (result == SelectionType.Neutral || result == SelectionType.Positive)
            {
                if (startGame)
                    toggleGameResult = await GameHelper.StartGame(game);
                else
                    toggleGameResult = await GameHelper.StopGame(game);
            }
            else if (result == SelectionType.Negative || result == SelectionType.Dismissed)
            {
                // Storing true means the dialog appears again on the next toggle, whatever the
                // checkbox held when it was cancelled.
                Settings.SetBoolValue(dialog.PopupKey, true);
                return null;
            }

            return toggleGameResult;
        }

        /// <summary>
        /// The stored value is the inverse of the checkbox. Ticking "do not show again" stores
        /// false, and then the GetBoolValue check in ToogleGamePlay skips the dialog.
        /// </summary>
        static void OnDialogCheckBoxCallback(string popupKey, bool IsChecked)
        {
            bool value = !IsChecked;

            Settings.SetBoolValue(popupKey, value);
        }

        /// <summary>
        /// Gets the exhibitions items.
        /// </summary>
        public static async Task<IList<Exhibition>> GetExhibitions(GetExhibitionQuery query)
        {
            // Returns the response data cast to a list on success and null on failure. A non-null
            // Data of another type makes the cast throw.
            ForumWebApiResponse responseExhibition = await LannoLixImpl.GetWebApiManager().GetExhibitions(query);
            if (responseExhibition.Success)
            {
                return (IList<Exhibition>)responseExhibition.Data;
            }

            return null;
        }

        /// <summary>
        /// Offers a per-display language choice only when the display supports more than one
        /// language and language selection is available. Otherwise it returns null. The list shows
        /// every configured language, not only the supported ids. The negative, neutral and
        /// positive buttons map to cancel, apply to all and apply to this display only. The
        /// returned tuple holds the pressed button and the chosen item.
        /// </summary>
        public static async Task<Tuple<SelectionType, ListItemModel>> ShowSupportedContentLanguagesDialog(GuideDisplayContent displayContent)
        {
            if (displayContent != null &&
                displayContent.SupportedContentLanguageIds.Length > 1 &&
                LannoLixImpl.IsLanguageSelectionAvailable())
            {
                var languageItems = new Collection<ListItemModel>();
                foreach (Language item in LannoLixImpl.GuideConfiguration.Languages)
                {
                    var itemList = new ListItemModel();
                    // A language that is both the stored global choice and this display's language
                    // gets the ALL label, because this branch is tested first.
                    if (item.Id.Equals(Settings.GetGuideLanguageSelectedId(LannoLixImpl.ConfigPreferenceKey("LanguageSelectedIdKey"))))
                    {
                        itemList.Title = item.Name + " (" + TextRes.Dialog_Selection_Button_ALL + ")";
                    }
                    else if (item.Id == displayContent.Language.Id)
                    {
                        itemList.Title = item.Name + " (" + TextRes.Dialog_Selection_Button_ONE + ")";
                    }
                    else
                    {
                        itemList.Title = item.Name;
                    }
                    itemList.Id = item.Id;

                    // SetSymbolParameters rewrites the Url of the configuration's own Symbol
                    // resource in place, so every later use of that symbol sees the icon-size
                    // query.
                    string languageIcon = SetSymbolParameters(item.Symbol, Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;
                    itemList.Image = string.IsNullOrWhiteSpace(languageIcon) ? EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_LANGUAGE) : languageIcon;
                    // An item is added only if the collection holds no equal item.
                    if (!languageItems.Contains(itemList))
                        languageItems.Add(itemList);
                }

                var popupList = new PopupListViewModel()
                {
                    Title = TextRes.SelectLanguageDialogTitle,
                    Subtitle = TextRes.Dialog_Languages_Selected_TEXT ?? "",
                    LabelNegativeButton = TextRes.Label_CANCEL,
                    LabelNeuteralButton = TextRes.Dialog_Selection_Button_ALL,
                    LabelPositiveButton = TextRes.Dialog_Selection_Button_ONE,
                    ListItems = new ObservableCollection<ListItemModel>(languageItems),
                };

                var langResult = await ListViewPopupPage.ShowPopupList(popupList);

                return langResult;
            }

            return null;
        }

        /// <summary>
        /// Returns true only when the content language actually changed. With zero or one
        /// configured language no popup appears. With zero, FirstOrDefault gives null, which
        /// UpdateAllContentLanguage rejects and so returns false.
        /// </summary>
        public static async Task<bool> ShowAllContentLanguagesDialog()
        {
            if (LannoLixImpl.GuideConfiguration != null &&
                LannoLixImpl.GuideConfiguration.Languages != null &&
                !IsPopupListLanguageSelectionDisplayed)
            {
                int totalLanguages = LannoLixImpl.GuideConfiguration.Languages.Count();
                if (totalLanguages <= 1)
                {
                    return await UpdateAllContentLanguage(LannoLixImpl.GuideConfiguration.Languages.FirstOrDefault());
                }
                else
                {
                    // This list is non-null here because the configuration and its languages were
                    // checked above.
                    var listModel = GetPopupListLanguageSelection();

                    if (listModel != null)
                    {
                        IsPopupListLanguageSelectionDisplayed = true;
                        var langResult = await ListViewPopupPage.ShowPopupList(listModel);
                        IsPopupListLanguageSelectionDisplayed = false;

                        // Only a result that carries a chosen item is applied. Any other outcome
                        // falls through to false.
                        if (langResult != null && langResult.Item2 != null)
                        {
                            return await SetMainLanguageCallBack(langResult.Item1, langResult.Item2);
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds the global language list and marks the stored selection with IsSelected and the
        /// "selected" label. Returns null when the guide configuration or its languages are
        /// missing.
        /// </summary>
        public static PopupListViewModel GetPopupListLanguageSelection()
        {
            if (LannoLixImpl.GuideConfiguration != null &&
                LannoLixImpl.GuideConfiguration.Languages != null)
            {
                var languageItems = new Collection<ListItemModel>();
                foreach (Language item in LannoLixImpl.GuideConfiguration.Languages)
                {
                    var itemList = new ListItemModel();
                    if (item.Id.Equals(Settings.GetGuideLanguageSelectedId(LannoLixImpl.ConfigPreferenceKey("LanguageSelectedIdKey"))))
                    {
                        itemList.Title = item.Name + " (" + TextRes.Label_Selected + ")";
                        itemList.IsSelected = true;
                    }
                    else
                    {
                        itemList.Title = item.Name;
                    }
                    itemList.Id = item.Id;

                    // As in the dialog above, this rewrites the Url of the configuration's Symbol
                    // resource in place.
                    string languageIcon = SetSymbolParameters(item.Symbol, Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;
                    itemList.Image = string.IsNullOrWhiteSpace(languageIcon) ? EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_LANGUAGE) : languageIcon;
                    languageItems.Add(itemList);
                }

                var popupList = new PopupListViewModel()
                {
                    Title = TextRes.Dialog_Language_TITLE + ":",
                    ListItems = new ObservableCollection<ListItemModel>(languageItems),
                };
                return popupList;
            }
            else
                return null;
        }

        /// <summary>
        /// Content types without their own icon, including any added later, fall back to the nearby
        /// icon.
        /// </summary>
        internal static ImageSource GetContentIconFromContentType(ContentType type)
        {
            switch (type)
            {
                case ContentType.Html:
                    return EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_HTML);

                case ContentType.Audio:
                    return EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_AUDIO);

                case ContentType.Video:
                    return EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_VIDEO);

                case ContentType.Video360:
                    return EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_VIDEO_360);

                default:
                    return EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_NEARBY);
            }
        }

        #region Language & Audience Selection

        /// <summary>
        /// The selection type is ignored. The language is looked up by the item's id, and an
        /// unknown id or a null item passes null on, which returns false.
        /// </summary>
        public static async Task<bool> SetMainLanguageCallBack(SelectionType type, ListItemModel result)
        {
            return await UpdateAllContentLanguage(LannoLixImpl.GuideConfiguration.Languages.FirstOrDefault(x => x.Id == result?.Id));
        }

        /// <summary>
        /// Applies a new content language. It acts only when the language has an IsoCode and its id
        /// differs from the stored one. Returns true when the language was stored and false when it
        /// was rejected or aborted.
        /// </summary>
        public static async Task<bool> UpdateAllContentLanguage(Language selected)
        {
            string languageSelectedIdKey = LannoLixImpl.ConfigPreferenceKey("LanguageSelectedIdKey");

            if (!string.IsNullOrWhiteSpace(selected?.IsoCode) &&
                selected?.Id != Settings.GetGuideLanguageSelectedId(languageSelectedIdKey))
            {
                // The game is stopped only when the new language differs from the live
                // ContentLanguage, which can differ from the stored id. For example, with stored
                // id 2, live language 2 and selected id 3, the game is stopped.
                bool stopActiveGame = selected?.Id != LannoLixImpl.ContentLanguage?.Id;

                // The warning appears only when a game exists and reports IsActive. A Neutral
                // answer leaves the language and the game untouched.
                if ((stopActiveGame && LannoLixImpl.ActiveGame != null) ? LannoLixImpl.ActiveGame.IsActive : false)
                {
                    var selection = await DialogUtils.DisplayAlert(TextRes.Dialog_Alert_TITLE,
                                                                   TextHelper.FormatText(TextRes.game_started_warning, TextRes.Dialog_Language_TITLE?.ToLowerInvariant(), ""),
                                                                   TextRes.Label_CANCEL,
                                                                   TextRes.Label_OK);
                    if (selection == SelectionType.Neutral)
                        return false;
                }

                // The live language is set before it is stored, so the stored id is read back from
                // ContentLanguage.
                LannoLixImpl.ContentLanguage = selected;

                Settings.SetGuideLanguageSelectedId(languageSelectedIdKey, LannoLixImpl.ContentLanguage?.Id);

                // StopGame is called whenever the language changed, even when the warning was
                // skipped or no game is active.
                if (stopActiveGame)
                {
                    await GameHelper.StopGame(LannoLixImpl.ActiveGame);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Applies an audience choice and returns whether it was stored. Unlike the language
        /// version, a null audience is accepted and clears the selection. The warning appears
        /// whenever any game exists, without checking IsActive.
        /// </summary>
        public static async Task<bool> UpdateAudience(Audience selected)
        {
            string audienceSelectedIdKey = LannoLixImpl.ConfigPreferenceKey("AudienceSelectedIdKey");

            // A null argument always passes. A non-null audience needs a non-blank Name and an id
            // different from the stored one. When clearing, stopActiveGame is true only if an
            // audience was set.
            if (selected == null ||
                (!string.IsNullOrWhiteSpace(selected?.Name) &&
                 !selected.Id.Equals(Settings.GetGuideAudienceSelectedId(audienceSelectedIdKey))))
            {
                bool stopActiveGame = selected?.Id != LannoLixImpl.ContentAudience?.Id;

                if (stopActiveGame && LannoLixImpl.ActiveGame != null)
                {
                    var selection = await DialogUtils.DisplayAlert(TextRes.Dialog_Alert_TITLE,
                                                                   TextHelper.FormatText(TextRes.game_started_warning, TextRes.Dialog_Audience_TITLE?.ToLowerInvariant(), ""),
                                                                   TextRes.Label_CANCEL,
                                                                   TextRes.Label_OK);
                    if (selection == SelectionType.Neutral)
                        return false;
                }

                LannoLixImpl.ContentAudience = selected;
                Settings.SetGuideAudienceSelectedId(audienceSelectedIdKey, LannoLixImpl.ContentAudience?.Id);

                if (stopActiveGame)
                {
                    await GameHelper.StopGame(LannoLixImpl.ActiveGame);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// With zero configured audiences, FirstOrDefault gives null, and UpdateAudience(null)
        /// clears the audience and returns true. With one audience, that audience is applied
        /// directly.
        /// </summary>
        public static async Task<bool> ShowAllContentAudienceDialog()
        {
            if (LannoLixImpl.GuideConfiguration != null &&
                LannoLixImpl.GuideConfiguration.Audiences != null &&
                !IsPopupListAudienceSelectionDisplayed)
            {
                var totalAudiences = LannoLixImpl.GuideConfiguration.Audiences.Count();
                if (totalAudiences <= 1)
                {
                    return await UpdateAudience(LannoLixImpl.GuideConfiguration.Audiences.FirstOrDefault());
                }
                else
                {
                    IsPopupListAudienceSelectionDisplayed = true;
                    // This list is non-null because the configuration and its audiences were
                    // checked above.
                    var audResult = await ListViewPopupPage.ShowPopupList(GetPopupListAudienceSelection());
                    IsPopupListAudienceSelectionDisplayed = false;

                    if (audResult != null && audResult.Item2 != null)
                    {
                        // If the chosen id matches no configured audience, null is passed on and
                        // the current audience is cleared.
                        return await UpdateAudience(LannoLixImpl.GuideConfiguration.Audiences.FirstOrDefault(x => x.Id == audResult.Item2.Id));
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Mirrors GetPopupListLanguageSelection for audiences and compares the stored id with each
        /// audience id.
        /// </summary>
        public static PopupListViewModel GetPopupListAudienceSelection()
        {
            if (LannoLixImpl.GuideConfiguration != null &&
                LannoLixImpl.GuideConfiguration.Audiences != null)
            {
                var audienceItems = new Collection<ListItemModel>();
                foreach (Audience item in LannoLixImpl.GuideConfiguration.Audiences)
                {
                    var itemList = new ListItemModel();
                    if (Settings.GetGuideAudienceSelectedId(LannoLixImpl.ConfigPreferenceKey("AudienceSelectedIdKey")) == item.Id)
                    {
                        itemList.Title = item.Name + " (" + TextRes.Label_Selected + ")";
                        itemList.IsSelected = true;
                    }
                    else
                    {
                        itemList.Title = item.Name;
                    }
                    itemList.Id = item.Id;

                    // This rewrites the Url of the configuration's Symbol resource in place, like
                    // the language lists.
                    string audienceIcon = SetSymbolParameters(item.Symbol, Constants.PARAM_LIST_ITEM_ICON_SIZE)?.Url;
                    itemList.Image = string.IsNullOrWhiteSpace(audienceIcon) ? EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_AUDIENCE) : audienceIcon;
                    audienceItems.Add(itemList);
                }

                var popupList = new PopupListViewModel()
                {
                    Title = TextRes.Dialog_Audience_TITLE + ":",
                    ListItems = new ObservableCollection<ListItemModel>(audienceItems),
                };

                return popupList;
            }
            else
                return null;
        }

        #endregion Language & Audience Selection

        /// <summary>
        /// Pushes a content page only when the calling page is on top of its own navigation stack.
        /// Returns whether it navigated, so a second call after the content page is pushed returns
        /// false.
        /// </summary>
        public static async Task<bool> OpenGuideContentPage(Page page, GuideViewItem item)
        {
            if (page.Navigation.NavigationStack.LastOrDefault() == page)
            {
                await LannoLixImpl.NavigateToPageAsync(page,
                            new GuideContentPage(item)
                            {
                                Title = item.Title
                            });

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the display item and return the selected by language.
        /// </summary>
        /// <returns>The exhibition item content.</returns>
        /// <param name="display">Display.</param>
        public static async Task<ExhibitionItem> GetExhibitionItemContent(GuideDisplay display, int langId, int? audId = null)
        {
            // Displays without an id return null before any request is made.
            if (display?.Id == null)
                return null;

            // If the request throws, the exception is swallowed and this fresh response is checked
            // instead.
            ForumWebApiResponse webIntem = new ForumWebApiResponse();

            try
            {
                webIntem = await GetGuideDisplayExhibitionItem(display.Id.Value, langId, audId);
            }
            catch (Exception)
            {
            }

            if (!webIntem.Success)
                return null;

            // The display keeps the fetched item even when no content matches and null is
            // returned.
            display.DisplayedItem = (ExhibitionItem)webIntem.Data;
            Content itemContent = GetGuideDisplayContent(display.DisplayedItem, langId, audId);

            if (itemContent != null)
            {
                // Contents is cut down to the single chosen entry, so callers get exactly one
                // content for the language and audience.
                display.DisplayedItem.Contents = new List<Content> { itemContent };
                return display.DisplayedItem;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Defaults to the venue's GuideHidePageTitleBar (true without a venue), until the preference is set.
        /// </summary>
        public static bool CheckIfGuidHasTitleBarDisabled()
        {
            return Settings.GetBoolValue(LannoLixImpl.ConfigPreferenceKey(Constants.IsFullScreenGuide), (LannoLixImpl.CurrentAppConfig as VenueConfiguration)?.GuideHidePageTitleBar ?? true);
        }

        /// <summary>
        /// Starts from a span centred on the default Position (latitude 0, longitude 0) with the
        /// configured zoom radius. It re-centres on the venue only when its coordinates are valid.
        /// Any exception keeps the earlier span.
        /// </summary>
        public static MapSpan GetVenueMapSpanCenter(VenueConfiguration config)
        {
            var fixedCenter = MapSpan.FromCenterAndRadius(new Position(), Distance.FromMeters(config.GeoLocationZoomDistanceInMeter));
            try
            {
                var venueCenter = new LatLngPosition(config.Latitude, config.Longitude);

                if (TKMapHelper.IsValidGeoPosition(venueCenter?.Latitude, venueCenter?.Longitude))
                {
                    fixedCenter = MapSpan.FromCenterAndRadius(new Position(venueCenter.Latitude, venueCenter.Longitude), Distance.FromMeters(config.GeoLocationZoomDistanceInMeter));
                }
            }
            catch { }

            return fixedCenter;
        }

        /// <summary>
        /// Fits the span to the venue and its Location displays that lie within
        /// GeoLocationMaxDistanceInMeter of the venue. Display coordinates are read as Y for
        /// latitude and X for longitude. Any exception, such as a null displayMap, is swallowed and
        /// leaves the last span assigned.
        /// </summary>
        public static MapSpan GetDisplayMapSpanCenter(VenueConfiguration config, DisplayMap displayMap)
        {
            var fixedCenter = GetVenueMapSpanCenter(config);
            try
            {
                var venueCenter = new LatLngPosition(config.Latitude, config.Longitude);

                if (TKMapHelper.IsValidGeoPosition(venueCenter?.Latitude, venueCenter?.Longitude))
                {
                    fixedCenter = MapSpan.FromCenterAndRadius(new Position(venueCenter.Latitude, venueCenter.Longitude), Distance.FromMeters(config.GeoLocationZoomDistanceInMeter));

                    if (displayMap.Displays != null)
                    {
                        var displayPosList = new List<Position> { new Position(venueCenter.Latitude, venueCenter.Longitude) };

                        foreach (var di in displayMap.Displays)
                        {
                            if (di.Type == DisplayType.Location)
                            {
                                var latLng = new LatLngPosition(di.Y, di.X);
                                if (venueCenter.GetDistanceTo(latLng).TotalMeters <= config.GeoLocationMaxDistanceInMeter)
                                {
                                    displayPosList.Add(new Position(di.Y, di.X));
                                }
                            }
                        }

                        // A count above one means at least one display joined the venue centre.
                        // With zoom 500 m and a computed radius of 200 m, the span is widened back
                        // to 500 m around the computed centre.
                        if (displayPosList.Count > 1)
                        {
                            fixedCenter = TKMapHelper.CalculateCenterData(displayPosList);
                            if (fixedCenter.Radius.Meters < config.GeoLocationZoomDistanceInMeter)
                                fixedCenter = MapSpan.FromCenterAndRadius(fixedCenter.Center, Distance.FromMeters(config.GeoLocationZoomDistanceInMeter));
                        }
                    }
                }
            }
            catch { }
            return fixedCenter;
        }

        /// <summary>
        /// Finds the GPS location whose Id equals the display id. Returns null when the
        /// configuration or its list is missing.
        /// </summary>
        internal static GpsLocation GetConfigurationGpsLocationFromDisplayId(int displayId)
        {
            return LannoLixImpl.GuideConfiguration?.GpsLocations?.FirstOrDefault(g => g.Id == displayId);
        }

        /// <summary>
        /// Returns the distance in meters, taken from the kilometre result times 1000. An invalid
        /// position or an unknown display both give 0, so 0 can also mean "no distance".
        /// </summary>
        internal static double GetUserDistanceToGpsLocationDisplay(Plugin.Geolocator.Abstractions.Position position, int displayId)
        {
            if (TKMapHelper.IsValidGeoPosition(position?.Latitude, position?.Longitude) && GetConfigurationGpsLocationFromDisplayId(displayId) is GpsLocation foundGeofenceBeaconLocation)
                return CalculateDistance(position, new Plugin.Geolocator.Abstractions.Position(foundGeofenceBeaconLocation.Latitude, foundGeofenceBeaconLocation.Longitude), DistanceUnits.Kilometers) * 1000;
            else
                return 0;
        }

        /// <summary>
        /// Finds the configured beacon whose Id equals the display id, or null.
        /// </summary>
        internal static Beacon GetConfigurationBeaconFromDisplayId(int displayId)
        {
            return LannoLixImpl.GuideConfiguration?.Beacons?.FirstOrDefault(g => g.Id == displayId);
        }

        /// <summary>
        /// Matches a detected beacon to the display's configured beacon by Minor value alone. The
        /// first detected beacon with that Minor wins, in list order. Returns null when nothing is
        /// detected or the display has no beacon.
        /// </summary>
        internal static IBeacon GetIBeaconFromDisplayId(IEnumerable<IBeacon> beacons, int displayId)
        {
            if (beacons != null && beacons.Any() && GetConfigurationBeaconFromDisplayId(displayId) is Beacon foundBeacon)
            {
                var beaconList = beacons.ToList();
                foreach (IBeacon b in beaconList)
                {
                    if (b.Minor == foundBeacon.Minor)
                    {
                        return b;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Unknown is returned both when the display has no configured beacon and when that beacon
        /// was not detected.
        /// </summary>
        internal static Proximity GetUserProximityToIBeaconDisplay(IEnumerable<IBeacon> beacons, int displayId)
        {
            if (GetIBeaconFromDisplayId(beacons, displayId) is IBeacon foundBeacon)
                return foundBeacon.Proximity;
            else
                return Proximity.Unknown;
        }

        /// <summary>
        /// Builds a query such as "?w=120&amp;mode=shrink" and puts it in place of the URL's
        /// current query. Sizes are truncated to int, so a width of 120.7 becomes 120. With no
        /// sizes and a blank mode, the parameter is just "?".
        /// </summary>
        public static string SetImageUrlSizeParameters(string imageUrl, double? width, double? height = null, string mode = "shrink")
        {
            string param;
            var values = new List<KeyValuePair<string, string>>();

            if (width != null)
                values.Add(new KeyValuePair<string, string>("w", ((int)width).ToString()));

            if (height != null)
                values.Add(new KeyValuePair<string, string>("h", ((int)height).ToString()));

            if (!string.IsNullOrWhiteSpace(mode))
                values.Add(new KeyValuePair<string, string>("mode", mode));

            using (var content = new FormUrlEncodedContent(values))
            {
                // FormUrlEncodedContent encodes the pairs, and Result blocks until the encoded
                // string is read.
                param = "?" + content.ReadAsStringAsync().Result;
            }

            return ReplaceUrlParameters(imageUrl, param);
        }

        /// <summary>
        /// Extension that rewrites the resource's Url in place and returns the same instance. A
        /// null resource returns null.
        /// </summary>
        public static Resource SetSymbolParameters(this Resource image, string param)
        {
            if (image != null)
            {
                image.Url = ReplaceUrlParameters(image.Url, param);
            }

            return image;
        }

        /// <summary>
        /// Only URLs that start with "http" in any case are changed, and only with a parameter
        /// string that starts with "?". Everything from the last "?" is replaced, so "a.jpg?w=10"
        /// with "?w=50" becomes "a.jpg?w=50". A URL without "?" has the parameter appended.
        /// </summary>
        public static string ReplaceUrlParameters(string url, string param)
        {
            if (!string.IsNullOrWhiteSpace(url) && url.ToLowerInvariant().StartsWith("http"))
            {
                //Replace url parameters
                int paramIndex = url.LastIndexOf("?");
                if (!string.IsNullOrWhiteSpace(param) && param.StartsWith("?"))
                {
                    if (paramIndex > 0)
                    {
                        url = url.Substring(0, paramIndex) + param;
                    }
                    else
                    {
                        url += param;
                    }
                }
            }

            return url;
        }

        /// <summary>
        /// A positive size asks for a width-only shrink. Any other size applies the fixed
        /// list-image parameter. Blank URLs return null. With preload set, the resized URL is
        /// cached for seven days.
        /// </summary>
        public static string UpdateImageUrlSizeParams(double imageSize, string imageUrl, bool preload = false)
        {
            if (!string.IsNullOrWhiteSpace(imageUrl))
            {
                if (imageSize > 0)
                    imageUrl = SetImageUrlSizeParameters(imageUrl, imageSize);
                else
                    imageUrl = ReplaceUrlParameters(imageUrl, Constants.PARAM_LIST_IMAGE_SIZE);

                if (preload)
                    PreLoadImagesFromUrl(imageUrl, 7);

                return imageUrl;
            }
            else
                return null;
        }

        /// <summary>
        /// Applies the optional parameter, then starts an FFImageLoading preload with the given
        /// cache lifetime. The preload task is not awaited, so the method returns at once, and the
        /// catch only sees exceptions thrown while the preload is being set up.
        /// </summary>
        public static void PreLoadImagesFromUrl(string url, int daysToCache = 1, string param = null)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;

            if (!string.IsNullOrWhiteSpace(param))
                url = ReplaceUrlParameters(url, param);

            try
            {
                FFImageLoading.ImageService.Instance
                              .LoadUrl(url, TimeSpan.FromDays(daysToCache))
                              .PreloadAsync();
            }
            catch { }
        }

        #endregion Public Static Methods
    }
}
