/*
 * Shows a grouped, tappable navigation menu whose view model is rebuilt from a configuration and a
 * navigation command, plus a footer that either takes an organization app from a venue back to the
 * venues list or opens a content URL. Loading depends on the global LannoLixImpl initialization
 * flag. Until the app initialization page has loaded, the page listens for UI property changes,
 * then reloads and unsubscribes once that flag changes. Venue configurations also wait for a forum
 * configuration change before reloading. Presenting the menu adjusts safe-area spacing before
 * reloading the items.
 */
using Forum.Models;
using LannoLix.Common;
using LannoLix.Common.Resources;
using LannoLix.Portable.DataTemplates;
using LannoLix.Portable.ViewCells;
using LannoLix.Util.Helpers;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using LannoLix.Common.Helpers;

namespace LannoLix.Portable.Views
{
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// Null whenever BindingContext is not a MenuPageViewModel. Several members below
        /// dereference it without a check, so UpdateMenuPageConfig must have run before they are
        /// called.
        /// </summary>
        public MenuPageViewModel ViewModel => BindingContext as MenuPageViewModel;

        public MenuPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Open the MenuPage as a ContentPage.
        /// Load the Page titles and sections
        /// </summary>
        /// <param name="appConfig"></param>
        public MenuPage(BaseConfig appConfig, ICommand navigateToMenuSelection)
        {
            InitializeComponent();
            // Creates the view model before the list is switched to grouping and before its tap
            // handler is attached.
            UpdateMenuPageConfig(appConfig, navigateToMenuSelection);

            ListViewMenu.IsGroupingEnabled = true;
            ListViewMenu.GroupHeaderTemplate = new ListGroupHeaderTemplateSelector();
            // Only ItemTapped is subscribed here. ListItemSelected also understands
            // selection-changed and item-visibility arguments, so it can be attached to those
            // events as well.
            ListViewMenu.ItemTapped += ListItemSelected;
            MenuFooter.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => HandleMenuFooterClick()) });
        }

        public void UpdateMenuPageConfig(BaseConfig appConfig, ICommand navigateToMenuSelection)
        {
            // Replacing the BindingContext discards the previous view model together with its
            // selected and previous items.
            BindingContext = new MenuPageViewModel(appConfig, navigateToMenuSelection);

            // Before the initialization page has loaded, the menu is prepared without reselecting.
            // For a root configuration, it reselects on the main thread, waiting 200 ms first when
            // ShowMenu(false) returns true. Any other configuration reselects immediately.
            if (!LannoLixImpl.IsAppInitializePageLoaded)
                UpdateMenu(false);
            else if (appConfig is RootConfiguration)
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var checkScreen = LannoLixImpl.ShowMenu(false);
                    if (checkScreen)
                        await Task.Delay(200);

                    UpdateMenu(true);
                });
            else
                UpdateMenu(true);
        }

        private void UpdateMenu(bool reselect)
        {
            UpdateMenuFooter(ViewModel?.AppConfig);

            // This subscription is removed again by OnForumConfigurationChanged itself, once a
            // usable configuration arrives.
            if (ViewModel?.AppConfig is VenueConfiguration)
                LannoLixImpl.RegisterConfigurationChangedHandler(OnForumConfigurationChanged);

            ReloadMenuItems(reselect);
        }

        public void ListItemSelected(object sender, EventArgs e)
        {
            // Each argument type is matched separately. A visibility event picks its item only
            // while the view model has no selection yet.
            MenuItem menuItem = null;
            if (e is ItemTappedEventArgs item)
            {
                if (item.Item is MenuItem tappedItem)
                    menuItem = tappedItem;
            }
            if (e is SelectedItemChangedEventArgs selectedItem)
            {
                if (selectedItem.SelectedItem is MenuItem changedItem)
                    menuItem = changedItem;
            }
            if (e is ItemVisibilityEventArgs visibleItem)
            {
                if (visibleItem.Item is MenuItem appearingItem && ViewModel.SelectedItem == null)
                    menuItem = appearingItem;
            }

            var listView = sender as ListView;
            // Clears the list's own selection so the same row can be picked again. The current
            // item is tracked by the view model instead.
            if (listView != null)
                listView.SelectedItem = null;

            if (menuItem != null)
                ViewModel.HandleSelectedItem((MenuItem)menuItem);
        }

        internal void OnUiPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Reacts only to the initialization flag. It clears both selections and
                // unsubscribes itself, so the reload and the nearby-venue check run once per
                // subscription.
                if (args.PropertyName.Equals("IsAppInitializePageLoaded"))
                {
                    if (ViewModel != null)
                    {
                        if (ViewModel?.AppConfig is VenueConfiguration)
                            LannoLixImpl.UnregisterConfigurationChangedHandler(OnForumConfigurationChanged);

                        ViewModel.SelectedItem = null;
                        ViewModel.PreviousSelectedItem = null;
                        LannoLixImpl.ForumUIPropertiesChanged -= OnUiPropertyChanged;
                        ReloadMenuItems(true);
                        LannoLixImpl.LoadNearbyVenueAndCheckLastNotificationAction();
                    }
                }
            });
        }

        private void OnForumConfigurationChanged(object sender, PropertyChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Waits until a guide configuration exists or the page shows the root
                // configuration, then unsubscribes. Only a venue configuration triggers a reload.
                if (LannoLixImpl.GuideConfiguration != null || ViewModel?.AppConfig is RootConfiguration)
                {
                    LannoLixImpl.ForumConfigurationChanged -= OnForumConfigurationChanged;
                    if (ViewModel?.AppConfig is VenueConfiguration)
                        ReloadMenuItems(true);
                }
            });
        }

        internal void UpdateMenuFooter(BaseConfig config)
        {
            // For an organization app showing a venue, the footer becomes a tinted back icon plus
            // a label. Otherwise it shows only a logo image.
            if (config is VenueConfiguration && LannoLixImpl.IsOrganizationApp())
            {
                // Derives the footer foreground from the navigation-bar title colour and the view
                // model's footer colour, using 0.69 as the contrast argument. The result tints the
                // icon and colours the label.
                var selectFooterForeColor = ColorHelper.ValidateBackgroundColorContrast(Common.Resources.AppConfigResources.ColorNavigationBarTitle, ViewModel.ListFooterColor, 0.69);
                MenuFooterIcon.Transformations = new System.Collections.Generic.List<FFImageLoading.Work.ITransformation>() {
                    new FFImageLoading.Transformations.TintTransformation(){ HexColor =  ColorHelper.GetHexColorString(selectFooterForeColor, true), EnableSolidColor = true }
                };
                MenuFooterLabel.TextColor = selectFooterForeColor;
                MenuFooterIcon.Source = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_NAV_BACK);
                MenuFooterImage.IsVisible = false;
                MenuFooterIcon.IsVisible = true;
                // The label text falls back in order: venues menu item title, then venues page
                // title, then the built-in venues title resource.
                var footerTitle = LannoLixImpl.RootConfiguration?.AppLocalization?.VenuesPage?.MenuItemConfig?.Title;
                if (string.IsNullOrWhiteSpace(footerTitle))
                    footerTitle = LannoLixImpl.RootConfiguration?.AppLocalization?.VenuesPage?.PageTitle;
                MenuFooterLabel.Text = !string.IsNullOrWhiteSpace(footerTitle) ? footerTitle : TextRes.Page_Title_Venues;
                MenuFooterLabel.IsVisible = true;
            }
            else
            {
                // A page-info logo from the localization takes precedence over the configuration's
                // own logo.
                MenuFooterImage.Source = config?.Localization?.MainMenuPage?.PageInfoLogo ?? config.LogoImage;
                MenuFooterImage.IsVisible = true;
                MenuFooterIcon.IsVisible = false;
                MenuFooterLabel.Text = string.Empty;
                MenuFooterLabel.IsVisible = false;
            }
        }

        internal void HandleMenuFooterClick()
        {
            LannoLixImpl.CheckNearbyContent = false;

            // Leaving a venue asks for a switch to no venue (null id). Only when that switch
            // succeeds are the stored nearby venue and display ids cleared.
            if (LannoLixImpl.IsOrganizationApp() && ViewModel?.AppConfig is VenueConfiguration)
            {
                int? venueId = null;
                if (LannoLixImpl.ChangeAppConfig(venueId))
                {
                    venueId = null;
                    Settings.NearbyVenueId = venueId;
                    venueId = null;
                    Settings.NearbyDisplayId = venueId;
                }
            }
            else
            {
                // In every other case, the footer opens the main menu page's content URL in the
                // browser.
                LannoLixImpl.OpenUrlInBrowser(ViewModel?.AppConfig?.Localization?.MainMenuPage.ContentUrl);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads on every appearance without reselecting an item.
            ReloadMenuItems();
        }

        protected override void OnDisappearing()
        {
            // Cancels any static menu page load still running when the page goes away.
            ViewModel.LoadingStaticMenuPagesTask?.Cancel();
        }

        public void OnPresented(bool presented)
        {
            var resizeTable = false;
            // Hiding the menu changes nothing. All layout work happens on presentation.
            if (presented)
            {
                if (Device.RuntimePlatform == Device.iOS)
                    ListViewMenu.HeightRequest = DependencyService.Get<IAppDependencyService>().ScreenInfo.Height;

                if (LannoLixImpl.PagesHasiOSSafeAreaOffset)
                {
                    ViewModel.MenuHeaderGroup.UsesSafeArea = true;
                    var navbarColor = ViewModel.MenuHeaderGroup.ListHeaderColor;
                    SafeAreaBox.Color = navbarColor;
                    SafeAreaBox.IsVisible = true;
                    StackContent.BackgroundColor = navbarColor;
                    var deviceOrientation = DependencyService.Get<IAppDependencyService>().GetOrientation();
                    // In portrait, a 44-unit coloured box covers the top inset and the footer gets
                    // 16 units of bottom padding. In landscape, the content shifts 54 units left,
                    // the footer is padded 54 units on the left, and the box collapses.
                    if (deviceOrientation == DeviceOrientations.Portrait)
                    {
                        StackContent.Margin = default;
                        MenuFooter.Padding = new Thickness(0, 0, 0, 16);
                        SafeAreaBox.HeightRequest = 44;
                    }
                    else
                    {
                        StackContent.Margin = new Thickness(- 54, 0, 0, 0);
                        MenuFooter.Padding = new Thickness(54, 0, 0, 0);
                        SafeAreaBox.HeightRequest = 0;
                    }

                    resizeTable = true;
                }
                else
                {
                    SafeAreaBox.IsVisible = false;
                    SafeAreaBox.HeightRequest = 0;
                }

                // Item safe space is recalculated only when the safe-area offset was applied
                // above.
                ReloadMenuItems(updateSafeSpace: resizeTable);
            }
        }

        /// <summary>
        /// Reloads all the menu items.
        /// </summary>
        public void ReloadMenuItems(bool reselect = false, bool updateSafeSpace = false)
        {
            // Once initialized, the UI-property handler is no longer needed. An empty menu loads
            // its full configuration, while an existing one refreshes only its static HTML items.
            if (LannoLixImpl.IsAppInitializePageLoaded)
            {
                LannoLixImpl.ForumUIPropertiesChanged -= OnUiPropertyChanged;
                if (!ViewModel.MenuItems.Any())
                    ViewModel.LoadMenuItemsConfig(reselect, true);
                else
                    ViewModel.ReloadStaticHtmlMenuItems(reselect);
            }
            else
            {
                LannoLixImpl.ForumUIPropertiesChanged -= OnUiPropertyChanged;
                // Removing before adding keeps at most one subscription from this page however
                // often reloads happen before initialization.
                LannoLixImpl.ForumUIPropertiesChanged += OnUiPropertyChanged;
                if (LannoLixImpl.AppInstance?.MainPage is RootPage rootPage)
                    rootPage.UpdateInitPage(ViewModel?.SelectedItem?.PageInfo?.PageLoadingMessage);
            }

            //Scroll to current (last selected) screen
            if (ViewModel?.SelectedItem is MenuItem selectedItem)
            {
                // Scrolls the last selected item into view, with animation, after each reload.
                ListViewMenu.ScrollTo(selectedItem, ScrollToPosition.MakeVisible, true);
            }

            // Passes true to the view model only when the device is in landscape.
            if (updateSafeSpace)
                ViewModel?.UpdateMenuItemsSafeSpace(DependencyService.Get<IAppDependencyService>().GetOrientation() == DeviceOrientations.Landscape);
        }
    }
}
