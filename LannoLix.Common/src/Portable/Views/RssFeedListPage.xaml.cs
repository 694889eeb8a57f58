/*
 * Lists feed items from RssFeedViewModel and opens a tapped item's link either in the browser or
 * in an in-app web page, depending on the page config. The view model reports status back through
 * PageCallback, which stops the refresh spinner on a loading status and updates the status view.
 * Item appear and disappear events re-check whether the list is empty, and size changes narrow the
 * list in landscape. On appearing, a first load runs only if nothing is loaded yet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using LannoLix.Common.Views;
using LannoLix.Common.Models;
using LannoLix.Common;
using Forum.Models.AppConfig;

namespace LannoLix.Portable.Views {

    public partial class RssFeedListPage : ContentPage {
        /// <summary>
        /// Last allocated size, so widths are recomputed only when the size actually changes.
        /// </summary>
        double width = 0;
        double height = 0;
        RssFeedViewModel ViewModel => BindingContext as RssFeedViewModel;
        public RssFeedListPage(PageConfig item) {
            InitializeComponent();

            BindingContext = new RssFeedViewModel(item, new Command(PageCallback));
            mListView.ItemTapped += async (sender, args) => {
                var selected = mListView.SelectedItem;
                var model = selected as BaseFeedModel;
                if (model != null) {
                    if (!(string.IsNullOrWhiteSpace(model.Link))) {
                        if (item.OpenContentLinksInBrowser) {
                            LannoLixImpl.OpenUrlInBrowser(model.Link);
                        } else {
                            await LannoLixImpl.NavigateToPageAsync(this, new WebSitePage(model.Link, model.Title), animated: true, useNavigationPage: true);
                        }
                    }
                    // Clearing the selection lets the same row be tapped again, even when the item
                    // has no link.
                    mListView.SelectedItem = null;
                }
            };
            mListView.ItemAppearing += ItemVisibility;
            mListView.ItemDisappearing += ItemVisibility;
        }

        void ItemVisibility(object sender, ItemVisibilityEventArgs e) {
            CheckEmptyList();
        }

        void CheckEmptyList() {
            if (mListView.ItemsSource is IEnumerable<BaseFeedModel> list) {
                // The status view shows only when the source is a sequence of feed models with no
                // items; Count() walks the whole sequence.
                StatusView.IsVisible = list.Count() == 0;
            } else
                StatusView.IsVisible = false;
        }

        public void PageCallback(object model) {
            if (model is EmptyModel emptyModel) {
                if (emptyModel.EmptyType == EmptyType.LOADING)
                    mListView.IsRefreshing = false;

                CheckEmptyList();
                StatusView.SetModel(emptyModel);
            }
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height); //must be called
            if (width != this.width || height != this.height) {
                this.width = width;
                this.height = height;
                // Portrait uses the full width; in landscape a width of 900 gives a list of 600
                // and a status view of 450.
                if (height > width) {
                    mListView.WidthRequest = width;
                    StatusView.WidthRequest = width;
                } else {
                    mListView.WidthRequest = width / 1.5;
                    StatusView.WidthRequest = width / 2;
                }
            }
        }
        protected override void OnAppearing() {
            base.OnAppearing();
            // Loading is skipped when items already exist or a load is running, so returning to
            // the page does not reload.
            if (ViewModel != null && ViewModel.CanLoadMore && !ViewModel.IsBusy &&
                ViewModel.FeedItems.Count <= 0)
                ViewModel.LoadItemsCommand.Execute(null);
        }
    }
}
