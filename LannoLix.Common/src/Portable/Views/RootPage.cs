/*
 * Acts as the app's root master-detail shell, with a MenuPage in Master and a
 * LannoLixNavigationPage in Detail. The constructor first derives a PageStyle from the
 * configuration, then shows an InitializationPage and wires up menu and UI events. A menu
 * selection goes through NavigateToMenuSelection, which builds or reuses a page cached in Pages
 * under the menu item's id. Guide-dependent content is redirected to an error page when no guide
 * configuration exists, and a pending app update replaces the target with an update page.
 * UpdateDetailsPage then shows the result, while the back-button and lifecycle overrides keep menu
 * and background state in step.
 */
using Forum.Admin.Models;
using Forum.Models.AppConfig;
using Forum.Models.Guide;
using LannoLix.BeaconGuide;
using LannoLix.Common;
using LannoLix.Common.BeaconGuide;
using LannoLix.Common.Helpers;
using LannoLix.Common.Pages;
using LannoLix.Common.Resources;
using LannoLix.Common.ViewModels;
using LannoLix.Models;
using LannoLix.Portable.Controls;
using LannoLix.Portable.Pages;
using LannoLix.Util.Helpers;
using Plugin.Beacon;
using Plugin.Onboarding;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Page = Xamarin.Forms.Page;


namespace LannoLix.Portable.Views
{
    public class RootPage : MasterDetailPage
    {
        /// <summary>
        /// Id of the menu item from the last navigation that succeeded. It is 0 until then, and
        /// cached pages compare against it to decide whether to rebuild when opened from a
        /// different page.
        /// </summary>
        int CurrentPageId;
        /// <summary>
        /// Page cache keyed by menu item id, plus the fixed key 1000 used for the
        /// missing-configuration page. UpdateMasterDetailsPages replaces it with an empty
        /// dictionary, so a configuration change drops every cached page.
        /// </summary>
        Dictionary<int, Page> Pages { get; set; }
        /// <summary>
        /// Built in InitNewConfig and passed to every LannoLixNavigationPage created here, and to
        /// detail.Init on Android, so all navigation bars share these colors.
        /// </summary>
        public PageStyleModel PageStyle { get; set; }
        public BaseConfig Config { get; set; }

        /// <summary>
        /// InitNewConfig must run before UpdateMasterDetailsPages, because the latter passes
        /// PageStyle to the initial navigation page; in the reverse order that page would receive a
        /// null style.
        /// </summary>
        public RootPage(BaseConfig config)
        {
            this.InvalidateMeasure();
            // setup rootPage
            InitNewConfig(config);
            UpdateMasterDetailsPages(config);
            // Forwards the menu's open or closed state to the MenuPage through OnPresentedChanged.
            IsPresentedChanged += OnPresentedChanged;
            MasterBehavior = MasterBehavior.Popover;

            // A static event that can be raised from any thread; OnUiPropertyChanged uses it only
            // to toggle the swipe gesture that opens the menu.
            LannoLixImpl.ForumUIPropertiesChanged += OnUiPropertyChanged;
        }

        /// <summary>
        /// Normalizes the configuration and derives the page colors, falling back to app resource
        /// colors when the configured hex values don't validate. It does not rebuild pages, so
        /// switching configuration also needs UpdateMasterDetailsPages.
        /// </summary>
        public void InitNewConfig(BaseConfig config)
        {
            // Config holds what UpdateConfigurationDefaults returns, so every later read of Config
            // sees the defaulted values rather than the raw argument.
            Config = AppConfigHelper.UpdateConfigurationDefaults(config);

            GameHelper.CheckGamesVenueConfigId(Config);
            var bgColor = ColorHelper.ColorValidateHexColorAndAlpha(Config.ColorPageBackground, AppConfigResources.ColorWindowBackground);
            var primaryColor = ColorHelper.ColorValidateHexColorAndAlpha(Config.ColorPrimary, AppConfigResources.ColorPrimary);
            var barText = ColorHelper.ColorValidateHexColorAndAlpha(Config.ColorNavigationBarTitle, AppConfigResources.ColorNavigationBarTitle);

            // The title text sits on the primary-colored bar, so both colors are validated first
            // and then the text color is adjusted for contrast against the bar color.
            barText = ColorHelper.ValidateBackgroundColorContrast(barText, primaryColor);

            PageStyle = new PageStyleModel
            {
                BarBackgroundColor = primaryColor,
                BarTextColor = barText,
                BackgroundColor = bgColor,
                ThemeAttributes = Config.AppTheme,

            };

        }

        /// <summary>
        /// Creates the initialization detail page only while Detail is null, so calling this again
        /// with a new configuration keeps the page currently shown. The page cache is always reset
        /// and the menu is bound to NavigateToMenuSelection.
        /// </summary>
        public void UpdateMasterDetailsPages(BaseConfig config)
        {
            if (Detail == null)
            {
                // Clearing the flag makes UpdateInitPage treat the app as still initializing, so
                // it can post loading messages to the new page.
                LannoLixImpl.IsAppInitializePageLoaded = false;
                Detail = new LannoLixNavigationPage(new InitializationPage(config), PageStyle, null, false);
            }

            Pages = new Dictionary<int, Page>();

            // Reuses an existing MenuPage instance and only updates its configuration; a new menu
            // is created only on the first call.
            if (Master as MenuPage is MenuPage menuPage)
                menuPage.UpdateMenuPageConfig(config, new Command(NavigateToMenuSelection));
            else
                Master = new MenuPage(config, new Command(NavigateToMenuSelection));
        }

        void OnUiPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The event may arrive off the UI thread, so the property change is marshaled to the
            // main thread; property names other than the swipe flag are ignored.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (args.PropertyName.Equals(nameof(LannoLixImpl.IsMainMenuSwipeGestureAwailable)))
                {
                    IsGestureEnabled = LannoLixImpl.IsMainMenuSwipeGestureAwailable;
                }
            });
        }

        public async Task NavigatePushAsync(Page page)
        {
            // Pushes onto the current Detail page's navigation through the shared navigation
            // helper rather than replacing Detail.
            await LannoLixImpl.NavigateToPageAsync(Detail, page);
        }

        /// <summary>
        /// Acts only while the app is initializing, or while a venue configuration still has no
        /// guide configuration. If the top page is already an InitializationPage, only its message
        /// is updated; otherwise a fresh InitializationPage is scheduled to become the detail.
        /// </summary>
        public void UpdateInitPage(string initMessage)
        {
            if (!LannoLixImpl.IsAppInitializePageLoaded || (Config is VenueConfiguration && LannoLixImpl.GuideConfiguration == null))
            {

                if (Detail?.Navigation?.NavigationStack?.LastOrDefault() is InitializationPage initPage)
                {
                    if (string.IsNullOrWhiteSpace(initMessage))
                        initMessage = TextHelper.FormatText(TextRes.Page_Loading, Config?.Localization?.Name, "...", true);
                    initPage.UpdatePageLoading(initMessage);
                }
                else
                    Device.BeginInvokeOnMainThread(async () => await UpdateDetailsPage(new InitializationPage(Config)));
            }
        }

        /// <summary>
        /// Arguments that are not a MenuItem are ignored. The switch prepares the cache entry,
        /// pageId may be redirected to the error key, a pending update may override the target, and
        /// on success CurrentPageId is set to the item's id even when an error or update page was
        /// shown instead.
        /// </summary>
        public void NavigateToMenuSelection(object selectedItem)
        {
            // navigate when menu item is selected
            if (selectedItem is MenuItem item)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    Page newPage = null;
                    // Starts as the item's id; the guide-dependent cases may replace it with the
                    // missing-configuration key returned by PageRequiresGuideConfiguration.
                    int? pageId = item.Id;
                    switch (item.ContentType)
                    {
                        // Built once and cached. On iOS it is rebuilt when selected while another
                        // item is current; for example, with current id 3, choosing cached venues
                        // item 5 yields a new page, while choosing 5 again when 5 is current keeps
                        // the cached one.
                        case PageContentType.Venues:
                            if (!Pages.ContainsKey(item.Id))
                            {
                                Pages.Add(item.Id, GetVenuesListPage(item.PageInfo));
                            }
                            // update some pages when  they are required to refresh
                            else if (CurrentPageId != item.Id && Device.RuntimePlatform.Equals("iOS"))
                            {
                                Pages[item.Id] = GetVenuesListPage(item.PageInfo);
                            }
                            break;
                        case PageContentType.Guide:
                            // Without a venue configuration nothing is cached under the item id,
                            // so the later lookup yields null, UpdateDetailsPage returns false and
                            // the detail stays as it is.
                            if (Config is VenueConfiguration)
                            {
                                // When the guide configuration is missing, pageId becomes the
                                // error key, whose page was just stored, and the guide page itself
                                // is not built.
                                pageId = PageRequiresGuideConfiguration(item);
                                if (pageId == item.Id)
                                {
                                    if (!Pages.ContainsKey(item.Id))
                                        Pages.Add(item.Id, SetupLandingPageGuides(item.PageInfo));
                                    // update some pages when  they are required to refresh
                                    else if (CurrentPageId != item.Id && Device.RuntimePlatform.Equals("iOS"))
                                    {
                                        Pages[item.Id] = SetupLandingPageGuides(item.PageInfo);
                                    }
                                }

                            }
                            break;
                        case PageContentType.Nearby:

                            // Built once; the beacon ranging region is read only when the page is
                            // first created.
                            if (!Pages.ContainsKey(item.Id))
                                Pages.Add(item.Id, new BeaconPage(item, LannoLixImpl.GetBeaconRangingRegion()));
                            break;

                        case PageContentType.Exhibitions:
                            // Follows the same guide-configuration check and iOS refresh rule as
                            // the Guide case.
                            if (Config is VenueConfiguration exhVenConfig)
                            {
                                pageId = PageRequiresGuideConfiguration(item);
                                if (pageId == item.Id)
                                {

                                    if (!Pages.ContainsKey(item.Id))
                                    {
                                        Pages.Add(item.Id, new ExhibitionsPage(item.PageInfo)); //ExhibitionsPage
                                    }
                                    // update some pages when  they are required to refresh
                                    else if (CurrentPageId != item.Id && Device.RuntimePlatform.Equals("iOS"))
                                    {
                                        Pages[item.Id] = new ExhibitionsPage(item.PageInfo);
                                    }
                                }

                            }
                            break;

                        // Unlike the other cases, the game page is rebuilt on every selection and
                        // overwrites any cached entry.
                        case PageContentType.Game:
                            {
                                var config = Config;
                                if (config is VenueConfiguration gameVenConfig)
                                {
                                    pageId = PageRequiresGuideConfiguration(item);
                                    if (pageId == item.Id)
                                    {
                                        var alwaysAllowContent = gameVenConfig.AlwaysAllowContent; // used to allow use games withuut BeaconRegion setup 
                                        // In test mode a stored setting overrides the
                                        // configuration flag, with the configuration value as its
                                        // default.
                                        if (LannoLixImpl.IsAppInTestMode)
                                            alwaysAllowContent = Settings.GetBoolValue(Constants.OnAppTestModeGuideAlwaysAllowContent, alwaysAllowContent);
                                        Page gamePage = null;
                                        // A null, empty or multi-game list shows the list page;
                                        // exactly one game shows its details page. For example, a
                                        // list of 1 opens GameDetailsPage with ActiveGame if set,
                                        // otherwise that game, while a list of 0 or 3 opens
                                        // GameItemsListPage.
                                        if (LannoLixImpl.GamesList == null || !LannoLixImpl.GamesList.Any() || LannoLixImpl.GamesList.Count > 1)
                                            gamePage = new GameItemsListPage(item.PageInfo, alwaysAllowContent);
                                        else if (LannoLixImpl.GamesList.FirstOrDefault() is Forum.Models.GameApi.Game firstGame)
                                            gamePage = new GameDetailsPage(GameHelper.GetGameDetailsPageInfo(firstGame, item.PageInfo), LannoLixImpl.ActiveGame ?? firstGame, null, alwaysAllowContent);

                                        if (!Pages.ContainsKey(item.Id))
                                            Pages.Add(item.Id, gamePage);
                                        else
                                            Pages[item.Id] = gamePage;
                                    }
                                }
                                break;
                            }
                        case PageContentType.Feed:
                            // Feed, podcast and Twitter pages are each created once per cache
                            // lifetime and reused on every later selection.
                            if (!Pages.ContainsKey(item.Id))
                                Pages.Add(item.Id, new RssFeedListPage(item.PageInfo));
                            break;
                        case PageContentType.Podcast:
                            if (!Pages.ContainsKey(item.Id))
                                Pages.Add(item.Id, new PodcastPage(item.PageInfo));
                            break;

                        case PageContentType.TwitterFeed:
                            if (!Pages.ContainsKey(item.Id))
                                Pages.Add(item.Id, new TwitterPage(item.PageInfo));
                            break;

                        case PageContentType.Html:
                            // Handled only for a MenuItemHtml that carries a static page. On
                            // repeat selection the cached page is reloaded in place rather than
                            // replaced, so UpdateDetailsPage receives the same instance.
                            if (item is MenuItemHtml itemHtml && itemHtml?.StaticPage is Forum.Models.Guide.Page itemHtmlContent)
                            {
                                if (!Pages.ContainsKey(item.Id))
                                {
                                    Pages.Add(item.Id, new HtmlStaticPage(itemHtmlContent));
                                }
                                else
                                {
                                    if (Pages[item.Id] is HtmlStaticPage myContentPage)
                                    {
                                        myContentPage.Reload("NavigateAsyncMenu");
                                    }
                                }
                            }
                            break;
                        case PageContentType.About:
                            if (!Pages.ContainsKey(item.Id))
                                Pages.Add(item.Id, new AboutPage(item.PageInfo));
                            break;
                        case PageContentType.Intro:
                            // The onboarding config is derived from the same ContentConfig just
                            // checked to be an AppIntro. Selecting the item while another one is
                            // current yields a new OnboardingPage on every platform, not only on
                            // iOS.
                            if (item.PageInfo?.ContentConfig is AppIntro contentIntro)
                            {
                                var onboardingConfig = OnboardingConfigHelper.GetOnboardingConfigFromIntroConfig(item.PageInfo?.ContentConfig);
                                if (!Pages.ContainsKey(item.Id))
                                    Pages.Add(item.Id, new OnboardingPage(onboardingConfig, embedded: true));
                                else if (CurrentPageId != item.Id)
                                {
                                    Pages[item.Id] = new OnboardingPage(onboardingConfig, embedded: true);
                                }
                            }
                            break;
                        case PageContentType.Settings:
                            if (!Pages.ContainsKey(item.Id))
                            {
                                // Title and icon come from the menu item, and the page is created
                                // once with the configuration current at that time.
                                Pages.Add(item.Id, new AppSettingsPage(Config)
                                {
                                    Title = item.Title,
                                    IconImageSource = item.Icon
                                });
                            }
                            break;
                    }


                    // A pending update redirects every item except Settings, so settings stay
                    // reachable. If a LandingPage is already on top, the menu is only closed and
                    // the method returns without updating CurrentPageId. Otherwise a fresh update
                    // page becomes the target ahead of the cache lookup.
                    if (LannoLixImpl.AppRequiresUpdate != null && item?.ContentType != PageContentType.Settings)
                    {
                        // is there a call from forum backend to update app
                        if (Detail?.Navigation?.NavigationStack?.LastOrDefault() is LandingPage)
                        {
                            IsPresented = false;
                            return;
                        }
                        else
                            newPage = SetUpdateAppPage(LannoLixImpl.AppRequiresUpdate); // show message to user
                    }

                    // TryGetValue leaves newPage null when the key is missing, which makes
                    // UpdateDetailsPage return false.
                    if (newPage == null && pageId.HasValue)
                        Pages.TryGetValue(pageId.Value, out newPage);

                    if (await UpdateDetailsPage(newPage))
                    {
                        // After a successful switch both back-button flags are cleared, so the
                        // next back press starts from the first step in OnBackButtonPressed.
                        ShouldCloseNextTimeBackButtonIsPressed = false;
                        Settings.CanNavigateBack = false;
                        IsGestureEnabled = true; // allow slide to open mennu
                        CurrentPageId = item.Id;

                    }
                });
            }
        }

        /// <summary>
        /// Returns false only for a null page; any other page returns true, including one that was
        /// already in the stack and caused no navigation. A Detail that is not a
        /// LannoLixNavigationPage is replaced outright. Otherwise Android reuses the navigation
        /// page, and other platforms replace Detail.
        /// </summary>
        public async Task<bool> UpdateDetailsPage(Page newPage)
        {
            if (newPage != null)
            {
                var detail = Detail as LannoLixNavigationPage;
                if (detail != null)
                {
                    // Skips all work when the page is already in the navigation stack or already
                    // on top.
                    if (!detail.Navigation.NavigationStack.Contains(newPage) && !newPage.Equals(detail.Navigation.NavigationStack.LastOrDefault()))
                    {

                        // Android swaps the root inside the existing navigation page. For example,
                        // stack [A, B] with new page C becomes [A] after the first pop, [C, A]
                        // after the insert, and [C] after the second pop; Init then reapplies
                        // PageStyle.
                        if (Device.RuntimePlatform.Equals("Android"))
                        {
                            IsPresented = false;
                            await detail.Navigation.PopToRootAsync();

                            Page currentPage = detail?.Navigation?.NavigationStack?.LastOrDefault();
                            if (!newPage.Equals(currentPage)) //check if is dfferentnew page
                            {
                                detail.Navigation.InsertPageBefore(newPage, currentPage);
                                // give the navigation stack time to take the inserted page before popping
                                await Task.Delay(270);
                                await detail.Navigation.PopToRootAsync();

                                detail?.Init(PageStyle);
                            }
                            currentPage = null;
                        }
                        else
                        {
                            // Other platforms wrap the page in a new navigation page, which
                            // discards the previous detail's history.
                            Page currentPage = detail?.Navigation?.NavigationStack?.LastOrDefault();
                            //first check if is dfferentnew page
                            if (!newPage.Equals(currentPage))
                            {
                                Detail = new LannoLixNavigationPage(newPage, PageStyle, null, false);
                                IsPresented = false;
                            }
                            currentPage = null;
                        }
                    }
                }
                else
                {
                    Detail = new LannoLixNavigationPage(newPage, PageStyle, null, false);
                    IsPresented = false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the item's id when the guide configuration exists. Otherwise it stores a freshly
        /// built error page under the key 1000 and returns that key, so the error page's texts
        /// match the item most recently selected.
        /// </summary>
        int PageRequiresGuideConfiguration(MenuItem item)
        {
            if (LannoLixImpl.GuideConfiguration == null)
            {
                var noContentError = 1000;
                if (!Pages.ContainsKey(noContentError))
                    Pages.Add(noContentError, SetMissingConfigurationPage(item.PageInfo));
                else
                    Pages[noContentError] = SetMissingConfigurationPage(item.PageInfo);
                return noContentError;
            }
            return item.Id;
        }

        /// <summary>
        /// The title falls back from the item's error title to the generic error title, the
        /// subtitle from the item's error message to an empty string, and the description is always
        /// the no-connection text. The page background is the item's hero image under a black
        /// filter at 0.8 alpha.
        /// </summary>
        Page SetMissingConfigurationPage(PageConfig localizedPageInfo)
        {
            var titleMissingGuideConfig = TextRes.Dialog_Error_TITLE;
            if (!String.IsNullOrWhiteSpace(localizedPageInfo?.PageErrorTitle))
                titleMissingGuideConfig = localizedPageInfo?.PageErrorTitle;

            var messageMissingGuideConfig = TextRes.Dialog_Alert_No_Connection_MESSAGE; //error occured when data was tried to be loaded at venue level.
            var viewModel = new VPLayoutViewModel
            {
                Title = localizedPageInfo?.PageTitle,
                ContentTitle = titleMissingGuideConfig,
                ContentSubtitle = localizedPageInfo?.PageErrorMessage ?? string.Empty,
                ContentDescription = messageMissingGuideConfig,
                ContentLayoutRatio = 1.0,

                // BackgroundImage
                PageBackgroundImage = localizedPageInfo?.PageInfoHeroImage,
                ShowPageBackgroundImageFilterColor = true,
                PageBackgroundImageFilterColor = Color.Black.MultiplyAlpha(0.8d),

                ContentBoxBackgroundColor = Color.Black.MultiplyAlpha(0.0d),

                // Thumpnail
                ContentThumbnailFrameColor = Color.Transparent,
                ContentThumbnailBorderWidth = new Thickness(0),

                ContentGravityVertical = LayoutOptions.Center,

                ContentTypeImage = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_INFO, null, "", ""),

                AnimationData = new AnimationData(Constants.ANIMATION_EXPLORE_NEARBY)
                {
                    Opacity = 0.1,
                    Scale = 0.6,
                    Loop = true,
                    AutoPlay = true
                },

                FabIcon = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_REFRESH, null, "", ""),
                FabMargin = new Thickness(0, 0, 0, 16),
                FabTapAction = "TapActionCheckConfiguration",
                FabGravityHorizontal = LayoutOptions.Center,
                FabGravityVertical = LayoutOptions.End,
                FabColor = Color.Red,
                ContentSafeAreaOffsetPortrait = new Thickness(0, 0, 0, 16),
                ContentSafeAreaOffsetLandscape = new Thickness(0, 0, 32, 0),
                HasSafeAreaOffset = LannoLixImpl.PagesHasiOSSafeAreaOffset,
                ContentDescriptionTextMaxLines = AppConfigResources.ContentDescriptionTextMaxLinesFullscreen
            };
            // Uses the same trim lengths as the update page, so both landing pages share layout
            // limits.
            viewModel.TrimContentTexts(contentDescriptionTrimLength: 30, contentSubtitleTrimLength: 60, contentTitleTrimLenth: 250);
            return new LandingPage(viewModel);
        }

        /// <summary>
        /// Colors cascade: the page background comes from the update info, else from the root
        /// configuration's background, else transparent. The text box uses the update info or the
        /// page background, and the text color is contrast-checked against that box. The image
        /// falls back to the root feature image and the icon to the platform app icon.
        /// </summary>
        Page SetUpdateAppPage(AppUpdateLocalization appUpdateInfo)
        {
            var pageBgColor = appUpdateInfo.PageBackgroundColor.ColorValidateHexColorAndAlpha(LannoLixImpl.RootConfiguration.ColorPageBackground.ColorValidateHexColorAndAlpha(Color.Transparent, 0), 0.7);

            var ctaBgColor = appUpdateInfo.TextBackgroundColor.ColorValidateHexColorAndAlpha(pageBgColor, 0.7);
            var textColor = ColorHelper.ColorValidateHexColorAndAlpha(appUpdateInfo?.TextColor, ctaBgColor.GetThemeBasedForegroundColor(), 0.7);
            textColor = ColorHelper.ValidateBackgroundColorContrast(textColor, ctaBgColor);
            var ctaColor = appUpdateInfo.ButtonColor.ColorValidateHexColorAndAlpha(AppConfigResources.ColorAccent, 0.7);
            var viewModel = new VPLayoutViewModel
            {
                Title = appUpdateInfo.PageTitle,
                ContentTitle = appUpdateInfo.Title,
                ContentSubtitle = appUpdateInfo.Subtitle,
                ContentDescription = appUpdateInfo.Description,
                ContentLayoutRatio = 1.0,

                // BackgroundImage
                PageBackgroundImage = null,
                ContentThumbnail = !String.IsNullOrWhiteSpace(appUpdateInfo.Image) ? appUpdateInfo.Image : LannoLixImpl.RootConfiguration.FeatureImage,
                ContentThumbnailBorderWidth = new Thickness(0),

                PageBackgroundColor = pageBgColor,
                ContentBoxBackgroundColor = ctaBgColor,
                ContentTextColor = textColor,
                // Thumpnail
                ContentThumbnailFrameColor = Color.Transparent,

                ContentGravityVertical = LayoutOptions.Center,

                ContentTypeImage = !String.IsNullOrWhiteSpace(appUpdateInfo.Icon) ? appUpdateInfo.Icon : AppConfigHelper.GetPlatformAppIcon(),

                AnimationData = new AnimationData(Constants.ANIMATION_UPDATE)
                {
                    Opacity = 1.0,
                    Scale = 1.0,
                    Loop = true,
                    AutoPlay = true
                },

                FabIcon = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_REFRESH, null, "", ""),
                FabMargin = new Thickness(0, 0, 0, 60),
                FabTapAction = "TapActionGoToAppStore",
                FabGravityHorizontal = LayoutOptions.Center,
                FabGravityVertical = LayoutOptions.End,
                FabColor = ctaColor,
                ContentSafeAreaOffsetPortrait = new Thickness(0, 0, 0, 16),
                ContentSafeAreaOffsetLandscape = new Thickness(0, 0, 32, 0),
                HasSafeAreaOffset = LannoLixImpl.PagesHasiOSSafeAreaOffset,
                ContentDescriptionTextMaxLines = AppConfigResources.ContentDescriptionTextMaxLinesFullscreen
            };
            viewModel.TrimContentTexts(contentDescriptionTrimLength: 30, contentSubtitleTrimLength: 60, contentTitleTrimLenth: 250);
            return new LandingPage(viewModel);
        }


        /// <summary>
        /// Called only from the Guide case after Config was checked to be a VenueConfiguration, so
        /// the cast holds there. With a single guide selection it builds that guide's landing page
        /// directly, using the venue's start-guide label as the loading message; otherwise it shows
        /// the list of guides.
        /// </summary>
        Page SetupLandingPageGuides(PageConfig localizedGuidesPageInfo)
        {
            var config = Config as VenueConfiguration;
            var pageLoadingMessage = config.VenueLocalization?.StartGuideButtonLabel;
            //remove lading page index can take user directly to first exhibition
            if (LannoLixImpl.IsThereOnlyOneGuideSelection())
                return SingleGuidePage.CreateGuideLandingPage(pageLoadingMessage, localizedGuidesPageInfo, LannoLixImpl.SelectedGuideExhibition, false);
            return new ExhibitionGuidesPage(config, localizedGuidesPageInfo);
        }

        /// <summary>
        /// Builds one card per venue that has both an Id and a main menu page localization; other
        /// venues are skipped. A null venue list gives a page with no cards.
        /// </summary>
        Page GetVenuesListPage(PageConfig localizedVenuesPageInfo)
        {
            var cards = new List<ImageContentModel>();
            if (LannoLixImpl.RootConfiguration?.VenueConfigurations is IEnumerable<VenueConfiguration> venueConfigurations)
            {
                foreach (var venueConfig in venueConfigurations)
                {
                    if (venueConfig.Id is int venueID)
                    {
                        var localizedPageInfo = venueConfig.VenueLocalization?.MainMenuPage;
                        if (localizedPageInfo != null)
                        {
                            var bgColor = ColorHelper.ColorValidateHexColorAndAlpha(venueConfig.ColorPrimary, Color.Gray);
                            var ctaColor = ColorHelper.ColorValidateHexColorAndAlpha(venueConfig.ColorAccent, Color.Accent);
                            // An alpha below 0.5 or exactly 1 is scaled by 0.8, while alphas in
                            // [0.5, 1) are kept. For example, opaque gray becomes 0.8 alpha, 0.3
                            // becomes 0.24, and 0.7 stays 0.7. The text colors are then derived
                            // from this frame color.
                            var frameColor = bgColor.A < 0.5 || bgColor.A == 1.0 ? bgColor.MultiplyAlpha(0.8) : bgColor;
                            var textColor = frameColor.GetThemeBasedForegroundColor();
                            var supportIcon = !String.IsNullOrWhiteSpace(venueConfig.IconImage);
                            cards.Add(new ImageContentModel
                            {
                                Id = venueConfig.Id ?? 0,
                                Title = localizedPageInfo.PageInfoTitle ?? venueConfig.VenueLocalization.Name,
                                Description = localizedPageInfo.PageInfoSubtitle ?? String.Empty,
                                DisplayImage = venueConfig.FeatureImage,
                                TextFrameColor = frameColor,
                                LoadingColor = ctaColor,
                                TextColor = textColor,
                                TextColor2 = textColor.MultiplyAlpha(0.8),
                                LoadingMessage = localizedPageInfo.PageLoadingMessage,
                                BackgroundColor = bgColor,
                                ContentIcon = venueConfig.IconImage,
                                ShowContentIcon = supportIcon
                            });
                        }
                    }
                }
            }

            return new VenuesListPage(localizedVenuesPageInfo, cards);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            OnRootPageAppearing();
            // Removing the handler before adding it keeps repeated appearances from registering it
            // twice.
            LannoLixImpl.AppIsInBackgroundChanged -= AppLifeCycleChanged;
            LannoLixImpl.AppIsInBackgroundChanged += AppLifeCycleChanged;
        }

        protected override void OnDisappearing()
        {
            // Unsubscribes first, so lifecycle events raised while the page is going away no
            // longer reach it.
            LannoLixImpl.AppIsInBackgroundChanged -= AppLifeCycleChanged;
            OnRootPageDisappearing();
            base.OnDisappearing();
        }

        /// <summary>
        /// Maps backgrounding onto the disappearing logic and foregrounding onto the appearing
        /// logic, both run on the main thread.
        /// </summary>
        void AppLifeCycleChanged(object sender, PropertyChangedEventArgs e)
        {
            if (LannoLixImpl.AppIsInBackground)
            {
                Device.BeginInvokeOnMainThread(() => OnRootPageDisappearing());
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => OnRootPageAppearing());
            }
        }

        public void OnRootPageDisappearing()
        {
            // The nearby-venue task is cancelled only once initialization has finished.
            if (LannoLixImpl.IsAppInitializePageLoaded)
                LannoLixImpl.LoadNearbyVenueAndCheckLastNotificationTask?.Cancel();
        }

        public void OnRootPageAppearing()
        {
            // Returns early while a monitoring check is already running, so overlapping triggers
            // from appearing and foregrounding don't start a second check.
            if (LannoLixImpl.IsCheckingMonitoringService)
                return;

            // check if we are sure that device has enabled services that are required for beacon monitoring or local notification service
            LannoLixImpl.CheckMonitoringServices(this);
            // The permission result comes back through OnNotificationPermissionGranted.
            DependencyService.Get<IAppDependencyService>().iOSCheckNotificationPermission(OnNotificationPermissionGranted);

            // Show new notification for app. Can be called multiple times i.e. ReloadFromFile
            if (LannoLixImpl.IsAppInitializePageLoaded)
                LannoLixImpl.LoadNearbyVenueAndCheckLastNotificationAction();
        }

        public void OnNotificationPermissionGranted(bool granted)
        {
            if (!granted)
            {
                // App can not send notifications 
            }
        }

        void OnPresentedChanged(object sender, EventArgs e)
        {
            // Passes the current IsPresented value so the menu can react to opening and closing.
            if (Master as MenuPage is MenuPage menuPage)
                menuPage.OnPresented(IsPresented);
        }

        /// <summary>
        /// Set when the menu is opened by a back press or a guide content page is on top, and
        /// cleared after a successful menu navigation.
        /// </summary>
        bool ShouldCloseNextTimeBackButtonIsPressed { get; set; }

        /// <summary>
        /// Returning true consumes the press, and calling base hands it to the platform. Pages with
        /// their own back handling are asked first, and a guide content page arms the flag.
        /// Otherwise the press opens the menu once before passing on. For example, on a list page
        /// with the menu closed, the first press opens the menu and sets CanNavigateBack, and the
        /// second press arms the flag and calls base.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                var currentPage = Detail?.Navigation?.NavigationStack.LastOrDefault();
                if (currentPage is IVpContentPageHelper iconTray)
                {
                    if (iconTray.OnNavigateBack())
                        return base.OnBackButtonPressed();
                    return true;
                }

                if (currentPage is GuideCarouselPage activitiesLanding)
                {
                    if (activitiesLanding.OnNavigateBack())
                        return base.OnBackButtonPressed();
                    return true;
                }

                if (currentPage is GuideContentPage)
                {
                    ShouldCloseNextTimeBackButtonIsPressed = true; // menu is collapsed / navigation is initialized, so the first button press doesn't do any "nav pop" back
                    return base.OnBackButtonPressed();
                }

                if (IsPresented && !ShouldCloseNextTimeBackButtonIsPressed)
                {
                    ShouldCloseNextTimeBackButtonIsPressed = true;
                    return base.OnBackButtonPressed();
                }

                // Any remaining flag or an open menu lets the press through and clears
                // CanNavigateBack.
                if (Settings.CanNavigateBack || ShouldCloseNextTimeBackButtonIsPressed || IsPresented)
                {
                    Settings.CanNavigateBack = false;
                    return base.OnBackButtonPressed();
                }
                // Slide menu is opened
                IsPresented = true;
                Settings.CanNavigateBack = true;
                return true;
            }
            catch (Exception e)
            {
                var msg = "Back Navigation Failed: " + e.Message;
            }
            // Reached only after an exception, in which case the press is consumed.
            return true;
        }
    }
}
