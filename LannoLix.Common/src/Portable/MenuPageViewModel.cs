/*
 * Builds and maintains the main navigation menu of a Xamarin.Forms app from the loaded app
 * configuration. LoadMenuItemsConfig turns the localization's pages into MenuItems, AddMenuItem
 * sorts them into top, middle and bottom buckets, and UpdateMenuList turns those buckets into the
 * bound MenuItems sections, either as one flat section or as separate groups.
 * ReloadStaticHtmlMenuItems can fetch extra HTML pages from a web API on a background task and
 * then, on the main thread, rebuild the list with them appended to the middle bucket. The buckets
 * are shared state created by LoadMenuItemsConfig, so it must run before AddMenuItem or the static
 * reload. HandleSelectedItem either opens a browser and then restores the previous selection, or
 * passes the item to the injected command.
 */
using Forum.Models;
using Forum.Models.AppConfig;
using LannoLix.Common;
using LannoLix.Portable;
using LannoLix.Common.Data.Queries;
using LannoLix.Common.Helpers;
using LannoLix.Common.Resources;
using LannoLix.Util.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace LannoLix.Portable
{
    public class MenuPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Main menu page settings taken from the localization; SetPageInfo reads the title, colors
        /// and messages from it.
        /// </summary>
        public PageConfig MenuConfig;
        /// <summary>
        /// One section object reused across rebuilds: UpdateMenuList clears and refills it each
        /// time, and in ungrouped mode it holds every menu item.
        /// </summary>
        public MenuHeader MenuHeaderGroup;

        /// <summary>
        /// Cancellation source for the latest static page fetch; each reload cancels the previous
        /// one and replaces it.
        /// </summary>
        public CancellationTokenSource LoadingStaticMenuPagesTask { get; private set; }

        /// <summary>
        /// Next free menu item id after the configured pages, so the fetched HTML pages continue
        /// the numbering instead of colliding with it.
        /// </summary>
        public int MenuIdIndex { get; private set; } = 0;
        /// <summary>
        /// Language id the static pages were last loaded for. It starts at 0, and a fetch runs only
        /// when the selected language differs from it.
        /// </summary>
        int menuLanguageId = 0;

        /// <summary>
        /// Copy of the middle bucket plus the fetched HTML pages, rebuilt on the main thread after
        /// each successful fetch.
        /// </summary>
        private ICollection<MenuItem> staticMenuItems;
        private ICollection<MenuItem> topMenuItems;
        private ICollection<MenuItem> middelMenuItems;
        private ICollection<MenuItem> bottomMenuItems;
        public BaseConfig AppConfig { get; private set; }
        public MenuItem selectedItem;
        /// <summary>
        /// Whenever the selection changes, the old item is stored as PreviousSelectedItem and its
        /// Selected flag is cleared before the new item is flagged. Setting null therefore still
        /// records the old item as the previous one.
        /// </summary>
        public MenuItem SelectedItem {
            get { return selectedItem; }
            set
            {
                if (selectedItem != null)
                {
                    PreviousSelectedItem = selectedItem;
                    selectedItem.Selected = false;
                }
                SetProperty(ref selectedItem, value);
                if (selectedItem != null) selectedItem.Selected = true;
            }
        }
        public MenuItem PreviousSelectedItem;


        ImageSource menuDrawerIcon = (ImageSource)Constants.ICON_MAIN_MENU_IOS;
        public ImageSource MenuDrawerIcon
        {
            get { return menuDrawerIcon; }
            set { SetProperty(ref menuDrawerIcon, value); }
        }

        /// <summary>
        /// Sections bound to the menu list; UpdateMenuList clears and refills this collection in
        /// place.
        /// </summary>
        public ObservableCollection<MenuSection> MenuItems { get; set; } = new ObservableCollection<MenuSection>();

        Color listSeperatorColor = Color.White;
        Color listFooterColor = Color.White;
        Color menuItemTextColor = ColorHelper.DefaultPlatformColor();
        Color menuItemIconColor = ColorHelper.DefaultPlatformColor();
        
        public MenuPageViewModel() { }
        /// <summary>
        /// AppConfig must be assigned before SetPageInfo, because SetPageInfo reads it. The
        /// parameterless constructor skips both, which leaves MenuHeaderGroup null.
        /// </summary>
        public MenuPageViewModel(BaseConfig config, ICommand menuItemSelectedCommand)
        {
            MenuItemSelectedCommand = menuItemSelectedCommand;
            AppConfig = config;
            SetPageInfo();
        }

        /// <summary>
        /// The title falls back from the menu item title, to the page title, to "...". Each color
        /// is validated against a resource fallback with 0.7 passed as the alpha argument, and the
        /// footer color falls back to the page background color.
        /// </summary>
        protected void SetPageInfo()
        {
            MenuConfig = AppConfig?.Localization?.MainMenuPage;
            Title = MenuConfig?.MenuItemConfig?.Title ?? MenuConfig?.PageTitle ?? "...";
            BackgroundColor = ColorHelper.ColorValidateHexColorAndAlpha(MenuConfig?.PageBackgroundColor, AppConfigResources.ColorWindowBackground, 0.7);
            // UpdateMenuList adds to this header on every call, so it has to exist before any menu
            // load.
            MenuHeaderGroup = new MenuHeader(MenuConfig) { LongName = TextRes.menu_group_main};
            ListSeperatorColor = ColorHelper.ColorValidateHexColorAndAlpha(MenuConfig?.PageInfoColor, AppConfigResources.ColorPrimaryDark, 0.7);
            ListFooterColor = ColorHelper.ColorValidateHexColorAndAlpha(MenuConfig?.PageFooterColor ?? MenuConfig?.PageBackgroundColor, AppConfigResources.ColorWindowBackground, 0.7);
            // Clearing the selection here stores any current item as PreviousSelectedItem.
            SelectedItem = null;
            LoadingMessage = MenuConfig?.PageLoadingMessage;
            ErrorTitle = MenuConfig?.PageErrorTitle;
            ErrorMessage = MenuConfig?.PageErrorMessage;
        }

        /// <summary>
        /// Each bucket is sorted by Order on its own, never across buckets, and none of them may be
        /// null. Example: top [A order 2, B order 1], middle [C], bottom [D]. Ungrouped, this gives
        /// one section B, A, C, D. Grouped, it gives the header with B, A, a "more" section with C
        /// and an "other" section with D.
        /// </summary>
        public void UpdateMenuList(IEnumerable<MenuItem> top, IEnumerable<MenuItem> middel, IEnumerable<MenuItem> bottom, bool reselect = false, bool grouped = false)
        {
            // With reselect the selection is cleared first, so the fallback further down picks the
            // previous item or the first item and passes it on to HandleSelectedItem.
            if (reselect) SelectedItem = null;

            MenuItems.Clear();
            MenuHeaderGroup.Clear();
            if (top.Any())
            {
                var topSorted = top.OrderBy(x => x.Order).ToList();
                foreach (var x in topSorted)
                {
                    MenuHeaderGroup.Add(x);
                }
                // In grouped mode the header section appears only when there are top items.
                if (grouped) MenuItems.Add(MenuHeaderGroup);
            }
            
            if (middel.Any())
            {
                var middelSorted = middel.OrderBy(x => x.Order).ToList();

                if (grouped)
                {
                    var middelGroup  = new MenuSection { LongName = TextRes.menu_group_more, SectionTextColor = AppConfigResources.ColorPrimaryDark, SectionColor = Color.LightGray.MultiplyAlpha(0.2) };
                    foreach (var x in middelSorted)
                    {
                        middelGroup.Add(x);
                    }
                    MenuItems.Add(middelGroup);
                }
                else
                {
                    foreach (var x in middelSorted)
                    {
                        MenuHeaderGroup.Add(x);
                    }
                }
            }

            if (bottom.Any())
            {
                var bottomSorted = bottom.OrderBy(x => x.Order).ToList();
                if (grouped)
                {
                    var bottomGroup = new MenuSection { LongName = TextRes.menu_group_other, SectionTextColor = AppConfigResources.ColorPrimaryDark, SectionColor = Color.LightGray.MultiplyAlpha(0.2) };
                    foreach (var x in bottomSorted)
                    {
                        bottomGroup.Add(x);
                    }
                    MenuItems.Add(bottomGroup);
                }
                else
                {
                    foreach (var x in bottomSorted)
                    {
                        MenuHeaderGroup.Add(x);
                    }
                }
            }

            // In ungrouped mode the header is always added, even when it holds no items.
            if (!grouped)
            {
                MenuItems.Add(MenuHeaderGroup);
            }
            if (SelectedItem == null)
            {
                // The previous selection wins; only when there is none does the first item of the
                // first section get selected.
                SelectedItem = PreviousSelectedItem ?? MenuItems?.FirstOrDefault()?.FirstOrDefault();
            }
            // Reselecting opens the chosen item again, either in the browser or through
            // MenuItemSelectedCommand.
            if (reselect) HandleSelectedItem(SelectedItem);
        }


        public Color ListSeperatorColor
        {
            get { return listSeperatorColor; }
            set
            {
                SetProperty(ref listSeperatorColor, value);
            }
        }
        public Color ListFooterColor
        {
            get { return listFooterColor; }
            set
            {
                SetProperty(ref listFooterColor, value);
            }
        }

        public Color MenuItemTextColor
        {
            get { return menuItemTextColor; }
            set
            {
                SetProperty(ref menuItemTextColor, value);
            }
        }

        public Color MenuItemIconColor
        {
            get { return menuItemIconColor; }
            set
            {
                SetProperty(ref menuItemIconColor, value);
            }
        }

        string webPageUrl = string.Empty;
        public string WebPageUrl
        {
            get { return webPageUrl; }
            set { SetProperty(ref webPageUrl, value); }
        }

        /// <summary>
        /// Applies the menu's background and text/icon colors to the item, then files it by
        /// Priority. Any priority that isn't Top or Middel goes to the bottom bucket.
        /// </summary>
        void AddMenuItem(MenuItem menuItem)
        {
            menuItem.SetConfig(BackgroundColor, AppConfig?.Localization?.MainMenuPage?.MenuItemConfig?.TitleColor, AppConfig?.Localization?.MainMenuPage?.MenuItemConfig?.IconColor);

            switch (menuItem.Priority)
            {
                case MenuItemPriority.Top:
                    topMenuItems.Add(menuItem);
                    break;
                case MenuItemPriority.Middel:
                    middelMenuItems.Add(menuItem);
                    break;
                case MenuItemPriority.Bottom:
                default:
                    bottomMenuItems.Add(menuItem);
                    break;
            }
        }

        /// <summary>
        /// Builds fresh buckets on every call. Item ids are handed out one by one in the order of
        /// the checks below, so moving a check renumbers every item after it.
        /// </summary>
        public void LoadMenuItemsConfig(bool reselect = false, bool reloadStaticHtmlMenuItems = true)
        {
            topMenuItems = new List<MenuItem>();
            bottomMenuItems = new List<MenuItem>();
            middelMenuItems = new List<MenuItem>();

            CommonLocalization currentLocalization = AppConfig.Localization;

            int menuItemId = 0;
            // Organization apps get a venues entry; venue apps get their guide, exhibition, game
            // and nearby pages.
            if (AppConfig is RootConfiguration && currentLocalization is AppOrgLocalization orgLocalization)
            {
                if (orgLocalization.VenuesPage != null) AddMenuItem(new MenuItem(menuItemId++, PageContentType.Venues, orgLocalization.VenuesPage));
            }
            else if (AppConfig is VenueConfiguration && currentLocalization is AppVenueLocalization venueLocalization)
            {
                if (venueLocalization?.GuidesPage != null) AddMenuItem(new MenuItem(menuItemId++, PageContentType.Guide, venueLocalization.GuidesPage));
                if (venueLocalization?.ExhibitionsPage != null) AddMenuItem(new MenuItem(menuItemId++, PageContentType.Exhibitions, venueLocalization.ExhibitionsPage));
                // The games page is listed only when games are available.
                if (LannoLixImpl.IsGamesAvailable() && venueLocalization?.GamesPage != null) AddMenuItem(new MenuItem(menuItemId++, PageContentType.Game, venueLocalization.GamesPage));
                if (venueLocalization?.NearbyDisplayPage != null) AddMenuItem(new MenuItem(menuItemId++, PageContentType.Nearby, venueLocalization.NearbyDisplayPage));
            }

            if (currentLocalization?.RssFeedPages != null)
                for (int i = 0; i < (currentLocalization?.RssFeedPages.Count); i++)
                {
                    var rssFeedContent = currentLocalization?.RssFeedPages[i];
                    // Only URLs starting with "http" (which includes https) that parse as absolute
                    // URIs are listed, and the URI's host is passed to the item as its extra text.
                    if(!string.IsNullOrEmpty(rssFeedContent?.ContentUrl) && rssFeedContent.ContentUrl.StartsWith("http") && Uri.TryCreate(rssFeedContent.ContentUrl, UriKind.Absolute, out Uri rssUri)) AddMenuItem(new MenuItem(menuItemId++, PageContentType.Feed, rssFeedContent, rssUri.Host));
                }

            if (currentLocalization?.TwitterFeedPages != null)
                for (int i = 0; i < (currentLocalization?.TwitterFeedPages.Count); i++)
                {
                    var twitterFeedContent = currentLocalization?.TwitterFeedPages[i];
                    // The result is either the typed config or an Exception, as the checks below
                    // test. The item is listed only when screen name, consumer key and secret are
                    // all non-blank, and the parsed object replaces the raw ContentConfig so the
                    // page gets the typed config. Exceptions are shown as debug messages, and any
                    // other result is skipped without notice.
                    var twitterConfig = AppConfigHelper.DeserializeConfigJsonData<TwitterFeedConfig>(twitterFeedContent?.ContentConfig);
                    if (twitterConfig is TwitterFeedConfig config && !string.IsNullOrWhiteSpace(config.TwitterApiScreenName) && !string.IsNullOrWhiteSpace(config.TwitterApiConsumerKey) && !string.IsNullOrWhiteSpace(config.TwitterApiConsumerSecret))
                    {
                        twitterFeedContent.ContentConfig = config;
                        AddMenuItem(new MenuItem(menuItemId++, PageContentType.TwitterFeed, twitterFeedContent, config.TwitterApiScreenName));
                    }
                    else if (twitterConfig is Exception ex)
                    {
                        LannoLixImpl.ShowDebugMessage(ex.Message);
                    }
                }



            if (currentLocalization?.PodcastFeedPages != null)
                for (int i = 0; i < (currentLocalization?.PodcastFeedPages.Count); i++)
                {
                    var podcastFeedContent = currentLocalization?.PodcastFeedPages[i];
                    // Podcast feeds pass the same URL checks as RSS feeds and also use the host as
                    // their extra text.
                    if (!string.IsNullOrEmpty(podcastFeedContent?.ContentUrl) && podcastFeedContent.ContentUrl.StartsWith("http") && Uri.TryCreate(podcastFeedContent.ContentUrl, UriKind.Absolute, out Uri podcastUri)) AddMenuItem(new MenuItem(menuItemId++, PageContentType.Podcast, podcastFeedContent, podcastUri.Host));
                }

            if (currentLocalization?.IntroPage != null)
            {
                var introConfigData = AppConfigHelper.DeserializeConfigJsonData<Forum.Admin.Models.AppIntro>(currentLocalization?.IntroPage?.ContentConfig);
                
                // Falls back to the root onboarding JSON when the page's own config is null in a
                // RootConfiguration app, or whenever the app is not an organization app.
                if (!(introConfigData != null || !(AppConfig is RootConfiguration)) || !LannoLixImpl.IsOrganizationApp())
                {
                    introConfigData = AppConfigHelper.DeserializeConfigJsonData<Forum.Admin.Models.AppIntro>(LannoLixImpl.RootConfiguration.AppLocalization.AppOnboardingJson);
                }
                
                // The intro entry appears only when the parsed config has at least one intro item.
                if (introConfigData is Forum.Admin.Models.AppIntro app && app.IntroItems?.Count > 0)
                {
                    currentLocalization.IntroPage.ContentConfig = introConfigData;
                    AddMenuItem(new MenuItem(menuItemId++, PageContentType.Intro, currentLocalization.IntroPage));
                }
                else if (introConfigData is Exception ex)
                {
                    LannoLixImpl.ShowDebugMessage(ex.Message);
                }
            }

            if (currentLocalization?.AboutPage != null) AddMenuItem(new MenuItem(menuItemId++, PageContentType.About, currentLocalization.AboutPage));
                        
            if (currentLocalization?.SettingsPage != null)
            {
                var settingsItem = new MenuItem(menuItemId++, PageContentType.Settings, currentLocalization.SettingsPage);
                AddMenuItem(settingsItem);
                // SetConfig runs again after AddMenuItem, so in test mode the fixed red colors
                // replace the default menu colors on the settings item.
                if (LannoLixImpl.IsAppInTestMode) settingsItem.SetConfig(BackgroundColor, "#c62828", "#c62828");
            }

            MenuIdIndex = menuItemId;

            // The configured menu is always built ungrouped here.
            UpdateMenuList(topMenuItems, middelMenuItems, bottomMenuItems, reselect);

            if (reloadStaticHtmlMenuItems) ReloadStaticHtmlMenuItems();
        }

        /// <summary>
        /// A fetch runs only when static items are enabled, the device is online and the selected
        /// language differs from the last loaded one. Example: with no language selected,
        /// setLanguageId is 0; if menuLanguageId is still 0, nothing is fetched.
        /// </summary>
        public void ReloadStaticHtmlMenuItems(bool reselect = false)
        {
            var setLanguageId = Settings.DeviceLanguageSelectedId ?? 0;

            if (AppConfig.LoadStaticMenuItems && LannoLixImpl.CheckIfConnectedToInternet() && setLanguageId != menuLanguageId)
            {
                // Cancels any fetch still running so that only the newest one can update the menu.
                LoadingStaticMenuPagesTask?.Cancel();
                LoadingStaticMenuPagesTask = new CancellationTokenSource();
                try
                {
                    // The task is not awaited, so the surrounding catch covers only exceptions
                    // thrown while starting it, and this method returns before the fetch ends.
                    Task.Run(async () => {
                        LoadingStaticMenuPagesTask.Token.ThrowIfCancellationRequested();

                        var request = new StaticHtmlPageRequest(Settings.DeviceLanguageSelectedId, AppConfig?.Id);
                        var response = await LannoLixImpl.CallWebApiRequest<ICollection<Forum.Models.Guide.Page>>(
                            request.ToApiRequest(),
                            LoadingStaticMenuPagesTask.Token
                        );

                        if (response.Success)
                        {
                            if (response.Data is ICollection<Forum.Models.Guide.Page> pages)
                            {
                                // A cancellation that arrives after the response stops the task
                                // before any menu change is queued.
                                LoadingStaticMenuPagesTask.Token.ThrowIfCancellationRequested();

                                // The bound collections change only on the main thread.
                                Device.BeginInvokeOnMainThread(() => {
                                    if (staticMenuItems == null) staticMenuItems = new List<MenuItem>(); else staticMenuItems.Clear();

                                    // Current middle items are copied first, so the fetched pages
                                    // join the middle bucket instead of replacing it.
                                    foreach (var item in middelMenuItems)
                                    {
                                        staticMenuItems.Add(item);
                                    }
                                    // Example: with MenuIdIndex 7, the pages get ids 7, 8, 9 and
                                    // so on, and each gets Order 1007. They sort after middle
                                    // items whose Order is lower, and because OrderBy is stable
                                    // they keep the order the API returned them in.
                                    int i = MenuIdIndex;
                                    foreach (var page in pages)
                                    {
                                        // Pages without a short title are left out of the menu.
                                        if (!string.IsNullOrWhiteSpace(page.ShortTitle))
                                        {
                                            var menuItem = new MenuItemHtml(i++, page, "")
                                            {
                                                Order = 1000 + MenuIdIndex
                                            };

                                            // Items that Contains reports as already present are
                                            // skipped; what counts as equal is decided by the menu
                                            // item's equality.
                                            if (!staticMenuItems.Contains(menuItem))
                                            {
                                                menuItem.SetConfig(BackgroundColor, AppConfig.Localization?.MainMenuPage?.MenuItemConfig?.TitleColor, AppConfig.Localization?.MainMenuPage?.MenuItemConfig?.IconColor);
                                                staticMenuItems.Add(menuItem);
                                            }
                                        }
                                    }

                                    // Top and bottom reuse the buckets from the last
                                    // LoadMenuItemsConfig; only the middle part changes.
                                    UpdateMenuList(topMenuItems, staticMenuItems, bottomMenuItems, reselect);
                                });
                            }
                            // The language is recorded only after a successful response, so a
                            // failed fetch is tried again on the next call.
                            menuLanguageId = setLanguageId;
                        }
                    }, LoadingStaticMenuPagesTask.Token);
                }
                catch { }            
            }
        }

        /// <summary>
        /// Passes true and the orientation to every item in every section.
        /// </summary>
        public void UpdateMenuItemsSafeSpace(bool isLandscape)
        {
            if (MenuItems != null && MenuItems.Any())
            {
                foreach (MenuSection section in MenuItems)
                {
                    foreach (var item in section) item.UpdateSafeSpace(true, isLandscape);
                }
            }
        }

        /// <summary>
        /// Case-insensitive ordinal substring test. An empty toCheck always matches because IndexOf
        /// returns 0 for it.
        /// </summary>
        public static bool ContainsOption(string source, string toCheck)
        {
            return source.IndexOf(toCheck, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public ICommand MenuItemSelectedCommand { get; }

        /// <summary>
        /// Items flagged to open in the browser are opened there. Every other item, including null,
        /// is handed to MenuItemSelectedCommand.
        /// </summary>
        internal void HandleSelectedItem(MenuItem selectedMenuItem)
        {
            SelectedItem = selectedMenuItem;
            if (selectedMenuItem?.PageInfo != null && selectedMenuItem.PageInfo.OpenContentUrlInBrowser && !string.IsNullOrWhiteSpace(selectedMenuItem.PageInfo.ContentUrl))
            {

                Device.BeginInvokeOnMainThread(async () => {
                    try
                    {
                        Uri url = new Uri(selectedMenuItem.PageInfo.ContentUrl);

                        if (selectedMenuItem.ContentType == PageContentType.Feed || selectedMenuItem.ContentType == PageContentType.Podcast)
                        {
                            string newUrl = $"{url.Scheme}://{url.Authority}";
                            for (int i = 0; i < url.Segments.Length - 1; i++)
                            {
                                newUrl += url.Segments[i];
                            }
                            url = new Uri(newUrl);
                        }

                        LannoLixImpl.OpenUrlInBrowser(url);
                        // After two seconds the previous selection is restored, so the menu stops
                        // showing the external link as the current page.
                        await Task.Delay(2000);
                        if (PreviousSelectedItem != null)
                        {
                            SelectedItem = PreviousSelectedItem;
                        }
                    }
                    catch
                    {
                        // An unparsable URL or a failed browser launch shows the page's error
                        // alert, with the generic error title as fallback, and then restores the
                        // previous selection.
                        await DialogUtils.DisplayAlert(selectedMenuItem.PageInfo.PageErrorTitle ?? TextRes.Label_Error, selectedMenuItem.PageInfo.PageErrorMessage, TextRes.Label_OK, "");
                        if (PreviousSelectedItem != null)
                        {
                            SelectedItem = PreviousSelectedItem;
                        }
                    }                                        
                });
            }
            else
            {
                MenuItemSelectedCommand?.Execute(selectedMenuItem);
            }
        }
    }
}
