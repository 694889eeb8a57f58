/*
 * Shows one game's details beside a grouped list of its tasks, and manages the list footer that
 * holds an empty or loading view. The view model reports back through PageCallback, wrapped in a
 * Command, with either an EmptyModel, which updates the footer, or a refresh string, which reloads
 * the tasks. Tapping a task either toggles play for a game that isn't active or opens the task's
 * first display behind a loading popup. Items load when the page appears; if the
 * configuration-changed registration asks to wait, loading reruns from that event instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Forum.Models.AppConfig;
using Forum.Models.GameApi;
using LannoLix.Common;
using LannoLix.Common.Helpers;
using LannoLix.Common.Models;
using LannoLix.Common.Resources;
using LannoLix.Common.ViewModels;
using LannoLix.Common.Views;
using LannoLix.Portable.ViewCells;
using Popups.Pages;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace LannoLix.Portable.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GameDetailsPage : ContentPage
    {
        GameDetailsViewModel ViewModel
        {
            get { return BindingContext as GameDetailsViewModel; }
        }

        object mFooter;

        public GameDetailsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the view model with a Command around PageCallback, so the view model's
        /// notifications about empty states and refreshes reach this page.
        /// </summary>
        public GameDetailsPage(PageConfig pageInfo, Game game, GameDetailsViewModel.GameDetailsPageCallBack callback = null, bool canSolveTasks = true)
        {
            InitializeComponent();

            PageInfoViewStack.SetInfoPadding(new Thickness(0, 0, 0, 80));
            mListView.BackgroundColor = Util.Helpers.ColorHelper.ColorValidateHexColorAndAlpha(pageInfo.PageBackgroundColor, Color.White, 0.7);

            BindingContext = new GameDetailsViewModel(pageInfo, new Command(PageCallback), game, callback, canSolveTasks);

            // Turns off the Android fast-scroll thumb for the task list; other platforms ignore
            // this setting.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ListView.SetIsFastScrollEnabled(mListView.On<Xamarin.Forms.PlatformConfiguration.Android>(), false);

            // Keeps the XAML-defined footer before anything changes it, because CheckEmptyList
            // sets Footer to null and needs this reference to put it back.
            mFooter = mListView.Footer;

            // Both appearing and disappearing items recheck emptiness, so the footer follows
            // changes to the item collection.
            mListView.ItemAppearing += ItemVisibility;
            mListView.ItemDisappearing += ItemVisibility;
        }


        void ItemVisibility(object sender, ItemVisibilityEventArgs e)
        {
            CheckEmptyList();
        }

        void CheckEmptyList()
        {
            // Treats ItemsSource as a list of groups; if the source has any other shape, the cast
            // gives null and the footer is left as it is.
            var source = mListView.ItemsSource as System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<BaseModel>>;

            if (source != null)
            {
                // Counts groups, not items: a source holding one group with no items counts as
                // non-empty, so the footer is removed.
                if (source.Count() == 0)
                    mListView.Footer = mFooter;
                else
                    mListView.Footer = null;
            }
        }

        public void PageCallback(object model)
        {
            EmptyModel empty = model as EmptyModel;
            if (empty != null)
            {
                CheckEmptyList();

                // The footer is an EmptyView only if CheckEmptyList just restored it, so a
                // non-empty list skips the model update.
                var emptyView = mListView.Footer as EmptyView;
                if (emptyView != null)
                {
                    // A LOADING model ends the pull-to-refresh spinner, since the empty view now
                    // shows the loading state itself.
                    if (empty.EmptyType == EmptyType.LOADING)
                        mListView.IsRefreshing = false;

                    emptyView.SetModel(empty);
                }
            }

            var refresh = model as string;
            if (refresh != null && refresh.Equals("TapActionGameUpdateResult"))
            {
                ViewModel.UpdateGameTasks();

            }
        }

        public async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var cell = e.Item;
            GameTaskViewModel quizGame = cell as GameTaskViewModel;
            if (quizGame != null && ViewModel.CanSolveTasks)
            {
                // A task from a game other than the active one asks the view model to toggle play
                // for that game and clears the selection, without opening the task.
                if (quizGame.GameTask.GameId != LannoLixImpl.ActiveGame?.Id)
                {
                    ViewModel.GameButtonTapped("TapActionGameTogglePlay", quizGame.GameTask.GameId);
                    ((ListView)sender).SelectedItem = null;
                    return;
                }
                // Only the first display of the task is opened; a task without displays shows an
                // error alert.
                var display = quizGame.GameTask.Displays.FirstOrDefault();
                if (display != null)
                {
                    var loadingDialog = LannoLixImpl.GetConfigThemedLoadingPage(TextRes.Page_Loading_Games);
                    await loadingDialog.ShowPopup();

                    await GameHelper.LoadContentPageWithGameTask(this, display.Id, new Command(PageCallback));

                    await loadingDialog.ClosePopup();
                }
                else
                {
                    await DialogUtils.DisplayAlert(TextRes.Dialog_Error_TITLE, TextRes.Page_Error_Games);
                }
            }

            ((ListView)sender).SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadGames();
        }

        protected override void OnDisappearing()
        {
            LannoLixImpl.ForumConfigurationChanged -= OnForumConfigurationChanged;

            base.OnDisappearing();
        }

        double width;
        double height;
        /// <summary>
        /// Caches the last size so that repeated calls with the same dimensions skip the layout
        /// work. For example, 400x800 is portrait: the panes are stacked and each is 400 high.
        /// 800x400 is landscape: the panes sit side by side, each 400 high, and the info pane is
        /// 400 wide.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;
                if (height > width)
                {
                    LayoutStack.Orientation = StackOrientation.Vertical;

                    GameInfoViewGrid.HeightRequest = height / 2;
                    LayoutListGrid.HeightRequest = height / 2;

                    ActiveGameInfoViewStack.WidthRequest = width;

                    EmptyView emptyView = mFooter as EmptyView;
                    if (emptyView != null) emptyView.HeightRequest = height / 2;
                }
                else
                {
                    LayoutStack.Orientation = StackOrientation.Horizontal;

                    GameInfoViewGrid.HeightRequest = height;
                    GameInfoViewGrid.WidthRequest = width / 2;
                    LayoutListGrid.HeightRequest = height;

                    ActiveGameInfoViewStack.WidthRequest = width / 2;

                    EmptyView emptyView = mFooter as EmptyView;
                    if (emptyView != null) emptyView.HeightRequest = height;
                }
            }
        }

        #region GameLoad

        /// <summary>
        /// Waits for a guide configuration, then removes itself on the main thread and retries
        /// loading, so the load runs once.
        /// </summary>
        void OnForumConfigurationChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (LannoLixImpl.GuideConfiguration != null)
                Device.BeginInvokeOnMainThread(
                    () =>
                    {
                        LannoLixImpl.ForumConfigurationChanged -= OnForumConfigurationChanged;
                        LoadGames();
                    });
        }

        void LoadGames()
        {
            // When the registration call returns true, loading is left to
            // OnForumConfigurationChanged.
            if (ViewModel == null || LannoLixImpl.RegisterConfigurationChangedHandler(OnForumConfigurationChanged))
                return;

            // Loads only when there are no items, so returning to the page doesn't reload the
            // tasks.
            if (!ViewModel.Items.Any())
            {
                ViewModel.LoadItemsCommand.Execute(null);
            }
        }

        #endregion
    }
}
