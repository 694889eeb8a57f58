/*
 * Lists exhibition guides on a content list page and opens the guide a user taps. When the page
 * appears with an empty list, LoadExhibitionGuides builds items from
 * LannoLixImpl.GuideConfiguration: at most one item for the free exhibitions, then one per route
 * exhibition, each made by CreateExhibitionGuidePageItem from a clone of the page's PageInfo. If
 * RegisterConfigurationChangedHandler returns true, loading stops early and
 * OnForumConfigurationChanged reloads once a guide configuration exists. A tap either pushes a
 * modal landing page or passes the guide to LannoLixImpl.OpenGuide through the root page's Detail.
 */
using LannoLix.Common;
using LannoLix.Common.Helpers;
using LannoLix.Common.Pages;
using LannoLix.Common.Resources;
using LannoLix.Models;
using LannoLix.Util.Helpers;
using Forum.Models;
using Forum.Models.AppConfig;
using Forum.Models.Guide;
using System;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace LannoLix.Portable.Views
{
    public partial class ExhibitionGuidesPage : Pages.ContentListPage
    {
        /// <summary>
        /// Null whenever BindingContext is not a ContentListPageViewModel, as with the
        /// parameterless constructor; LoadExhibitionGuides then returns at once and nothing is
        /// listed.
        /// </summary>
        ContentListPageViewModel ViewModel => BindingContext as ContentListPageViewModel;

        /// <summary>
        /// Set only by the two-argument constructor; Handle_ItemTapped reads it on every guide tap.
        /// </summary>
        VenueConfiguration Config { get; set; }

        public ExhibitionGuidesPage()
        {
            InitializeComponent();
        }

        public ExhibitionGuidesPage(VenueConfiguration config, PageConfig pageInfo)
        {
            InitializeComponent();

            // Items starts empty so that the empty check in OnAppearing triggers the first load.
            BindingContext = new ContentListPageViewModel(pageInfo)
            {
                Items = new System.Collections.ObjectModel.ObservableCollection<ImageContentModel>()
            };

            Config = config;

            var listView = GetListView();
            listView.On<Xamarin.Forms.PlatformConfiguration.Android>().SetIsFastScrollEnabled(false);

            listView.ItemTapped += Handle_ItemTapped;

            listView.IsPullToRefreshEnabled = false;
        }

        public async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = e.Item;
            // The page-level IsBusy makes taps during a running navigation do nothing but the
            // deselect below; taps on items of other types are also ignored.
            if (item is ExhibitionGuidePageItem guideItem && !IsBusy)
            {
                try
                {
                    IsBusy = true;
                    guideItem.IsBusy = true;

                    string startLabelButton = Config.VenueLocalization?.StartGuideButtonLabel;

                    // The modal path is used when the venue config asks for it, or in test mode
                    // when a stored setting does, with the config value as that setting's default.
                    if (Config.GuideShowModalDetailsPage ||
                        (LannoLixImpl.IsAppInTestMode && Settings.GetBoolValue(
                            Constants.OnAppTestModeGuideShowModalDetailsPage,
                            Config.GuideShowModalDetailsPage)))
                    {
                        // An open SingleGuidePage on top of the modal stack is popped first, so a
                        // second guide replaces it rather than stacking on it.
                        if (Navigation?.ModalStack?.LastOrDefault() is SingleGuidePage)
                            await Navigation.PopModalAsync();

                        await Navigation.PushModalAsync(SingleGuidePage.CreateGuideLandingPage(
                            startLabelButton, guideItem.PageInfo, guideItem.RouteExhibition, isModulPage: true));
                    }
                    else
                    {
                        var mainPage = LannoLixImpl.AppInstance?.MainPage;
                        var root = mainPage as RootPage;
                        // If the main page is not a RootPage, the tap opens nothing.
                        if (root != null)
                            await LannoLixImpl.OpenGuide(root.Detail, guideItem.PageInfo,
                                Constants.GUIDE_ACTION_INIT, guideItem.RouteExhibition);
                    }

                    guideItem.IsBusy = false;
                    IsBusy = false;
                }
                catch (Exception ex)
                {
                    guideItem.IsBusy = false;
                    IsBusy = false;
                    LannoLixImpl.ShowDebugMessage(ex.Message, Constants.DEBUG_FLAGS.DEBUG_FLAGS_EXCEPTIONS);
                }
            }

            // Runs after every tap, busy or not, and clears the selection so the tapped row does
            // not stay highlighted.
            Settings.CanNavigateBack = true;
            ((Xamarin.Forms.ListView)sender).SelectedItem = null;
        }

        public ExhibitionGuidePageItem CreateExhibitionGuidePageItem(
            Exhibition exhibition, bool isRouteExhibition = false)
        {
            // Free-exhibition texts apply only to non-route items; they overwrite the passed
            // exhibition's fields, creating an empty Exhibition when null is passed.
            var freeExhibitionConfig = !isRouteExhibition 
                ? LannoLixImpl.GuideConfiguration?.FreeExhibitionInfo : null;
            if (freeExhibitionConfig != null)
            {
                if (exhibition == null)
                    exhibition = new Exhibition();

                exhibition.ShortTitle = freeExhibitionConfig.ShortTitle;
                exhibition.LongTitle = freeExhibitionConfig.LongTitle;
                exhibition.Description = freeExhibitionConfig.Description;
                exhibition.Symbol = freeExhibitionConfig.Symbol;
                exhibition.LanguageId = freeExhibitionConfig.LanguageId;
            }

            // Cloned so each item can change its own title, description and image without altering
            // the page's PageInfo shared by all items.
            var pageInfo = ViewModel.PageInfo.Clone();

            var pageTitle = StringHelper.FirstNonEmpty(
                exhibition?.ShortTitle, exhibition?.LongTitle);
            // With no title found, the cloned page title and description are kept as they are.
            if (pageTitle != null)
            {
                pageInfo.PageInfoTitle = pageTitle.Trim();
                pageInfo.PageInfoDescription = exhibition?.Description?.Trim();
            }
            if (!string.IsNullOrWhiteSpace(exhibition?.Symbol?.Url))
                pageInfo.PageInfoHeroImage = exhibition.Symbol.Url;

            pageInfo.PageInfoSubtitle = null;

            var icon = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_NEARBY);
            Color pageColor = !string.IsNullOrWhiteSpace(pageInfo?.PageInfoColor) ?
                Color.FromHex(pageInfo.PageInfoColor) : AppConfigResources.ColorPrimary;

            // Only route items keep their exhibition as RouteExhibition; the free item gets null,
            // so tapping it opens the guide without a route exhibition.
            var item = new ExhibitionGuidePageItem(
                pageInfo, isRouteExhibition ? exhibition : null)
            {
                Title = pageInfo.PageInfoTitle,
                Description = pageInfo.PageInfoDescription,
                LoadingColor = AppConfigResources.ColorAccent,
                LoadingMessage = pageInfo.PageLoadingMessage,
                BackgroundColor = pageColor,
                ContentIcon = icon,
                ShowContentIcon = true
            };
            item.SetIconTransformations();
            item.SetDisplayImageSizeParams(DependencyService.Get<IAppDependencyService>()
                .ScreenInfo.SmallestScreenSize(), pageInfo.PageInfoHeroImage);

            return item;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (ViewModel?.Items != null && !ViewModel.Items.Any())
                LoadExhibitionGuides();

            LannoLixImpl.IsMainMenuSwipeGestureAwailable = true;
        }

        protected override void OnDisappearing()
        {
            // Drops the subscription so a hidden page does not reload; it is only added again
            // through LoadExhibitionGuides.
            LannoLixImpl.ForumConfigurationChanged -= OnForumConfigurationChanged;
            base.OnDisappearing();
        }

        private void OnForumConfigurationChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes that leave GuideConfiguration null are ignored; the handler unsubscribes
            // itself on the main thread, so the reload happens once.
            if (LannoLixImpl.GuideConfiguration != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    LannoLixImpl.ForumConfigurationChanged -= OnForumConfigurationChanged;
                    LoadExhibitionGuides();
                });
            }
        }

        private void LoadExhibitionGuides()
        {
            if (ViewModel == null ||
                LannoLixImpl.RegisterConfigurationChangedHandler(OnForumConfigurationChanged))
                return;

            // Clearing the existing collection instead of replacing it keeps the list bound to the
            // same instance.
            if (ViewModel.Items == null)
                ViewModel.Items = new System.Collections.ObjectModel.ObservableCollection<ImageContentModel>();
            else
                ViewModel.Items.Clear();

            // The exhibition is passed only when exactly one free exhibition exists; with, say,
            // three, null is passed and the single item is built from FreeExhibitionInfo alone.
            if (LannoLixImpl.GuideConfiguration?.FreeExhbitions?.Count() > 0)
            {
                var exhibitionListItem = CreateExhibitionGuidePageItem(
                    LannoLixImpl.GuideConfiguration.FreeExhbitions.Count() == 1 ?
                        LannoLixImpl.GuideConfiguration.FreeExhbitions.First() : null);
                if (exhibitionListItem != null)
                {
                    ViewModel.Items.Add(exhibitionListItem);
                }
            }

            if (LannoLixImpl.GuideConfiguration?.RouteExhbitions?.Count() > 0)
            {
                // Route items follow the free item, one per route exhibition in configuration
                // order.
                foreach (var exhibition in LannoLixImpl.GuideConfiguration.RouteExhbitions)
                {
                    var exhibitionListItem = CreateExhibitionGuidePageItem(exhibition, true);
                    if (exhibitionListItem != null)
                    {
                        ViewModel.Items.Add(exhibitionListItem);
                    }
                }
            }
        }
    }
}
