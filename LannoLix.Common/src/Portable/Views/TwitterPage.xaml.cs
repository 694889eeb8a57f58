/*
 * Xamarin.Forms page that lists tweets from a TwitterViewModel and opens a tapped tweet's status
 * page, either in the external browser or in an in-app WebSitePage. The view model is given a
 * Command that wraps PageCallback, and reports its state through it as an EmptyModel. The callback
 * stops the pull-to-refresh spinner for LOADING and passes the model to StatusView. StatusView is
 * shown only while the bound tweet list is empty. Tweets load on appearing only if the list is
 * empty, the view model is idle and it can load more.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Net.Http;
using Forum.Models;
using Xamarin.Forms;
using LannoLix.Common;
using LannoLix.Common.Helpers;
using LannoLix.Common.Models;
using LannoLix.Common.ViewModels;
using LannoLix.Portable.Views;
using Rg.Plugins.Popup.Extensions;

namespace LannoLix.Portable.Views
{
    public partial class TwitterPage : ContentPage
    {
        double width = 0, height = 0;

        TwitterViewModel ViewModel => BindingContext as TwitterViewModel;

        public TwitterPage(Forum.Models.AppConfig.PageConfig item)
        {
            InitializeComponent();

            BindingContext = new TwitterViewModel(item, new Command(PageCallback));

            mListView.ItemTapped += async (sender, args) =>
            {
                var p = mListView.SelectedItem;
                var tweet = p as Tweet;
                if (tweet != null)
                {
                    // The status URL puts the screen name into the template and appends the
                    // tweet's StatusID.
                    string url = Constants.URL_TWITTER_STATUS_PAGE.Replace("SCREEN_NAME", ViewModel.TwitterApi.TwitterApiScreenName) + tweet.StatusID.ToString();

                    if (item.OpenContentLinksInBrowser) LannoLixImpl.OpenUrlInBrowser(url);
                    else await LannoLixImpl.NavigateToPageAsync(this, new WebSitePage(url, tweet.Date));

                    // Clears the selection so the tapped row does not stay highlighted.
                    mListView.SelectedItem = null;
                }
            };

            // Emptiness is re-checked whenever a row appears or disappears; no collection-change
            // handler is attached here.
            mListView.ItemAppearing += ItemVisibility;
            mListView.ItemDisappearing += ItemVisibility;
        }

        void ItemVisibility(object sender, ItemVisibilityEventArgs e) => CheckEmptyList();

        void CheckEmptyList()
        {
            var c = mListView.ItemsSource as IEnumerable<Tweet>;
            // A source that is not an IEnumerable<Tweet>, including null, hides the status view.
            if (c != null) StatusView.IsVisible = c.Count() == 0;
            else StatusView.IsVisible = false;
        }

        public void PageCallback(object model)
        {
            var m = model as EmptyModel;
            if (m != null)
            {
                if (m.EmptyType == EmptyType.LOADING) mListView.IsRefreshing = false;
                CheckEmptyList();
                StatusView.SetModel(m);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Widths are recomputed only when the allocated size actually changes.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                if (height > width)
                {
                    mListView.WidthRequest = width;
                    StatusView.WidthRequest = width;
                }
                else
                {
                    // In landscape, for example 900 by 600, the list gets 600 and the status view
                    // 450.
                    mListView.WidthRequest = width / 1.5;
                    StatusView.WidthRequest = width / 2;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (ViewModel != null && ViewModel.CanLoadMore && !ViewModel.IsBusy)
            {
                // Already-loaded tweets are kept, so coming back to the page does not reload them.
                if (ViewModel.Tweets.Count > 0) return;

                ViewModel.LoadTweetsCommand.Execute(null);
            }
        }
    }
}
