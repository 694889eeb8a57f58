/*
 * Shows a podcast feed list whose PodcastViewModel is given a command wired to PageCallback, so
 * the view model can report empty or loading states back to the page. Tapping a feed item opens a
 * playback page for it. Items appearing or disappearing re-check whether the status view should
 * show. On appearing, items are loaded only when the list is empty and the view model is idle and
 * can load more. Width requests follow orientation on each size change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LannoLix.Common;
using LannoLix.Common.Models;
using LannoLix.Common.Views;
using LannoLix.Portable.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoLix.Portable.Views
{
    public partial class PodcastPage : ContentPage
    {
        double width;
        double height;

        PodcastViewModel ViewModel => BindingContext as PodcastViewModel;

        public PodcastPage(Forum.Models.AppConfig.PageConfig item)
        {
            InitializeComponent();

            BindingContext = new PodcastViewModel(item, new Command(PageCallback));

            mListView.ItemTapped += async (sender, args) =>
            {
              var tappedItem = mListView.SelectedItem;
             
              if (tappedItem is BaseFeedModel selectedItem)
              {
                await LannoLixImpl.NavigateToPageAsync(this, new PodcastPlaybackPage(selectedItem));

                mListView.SelectedItem = null;
              }
            };

            mListView.ItemAppearing += ItemVisibility;
            mListView.ItemDisappearing += ItemVisibility;
        }

        void ItemVisibility (object sender, ItemVisibilityEventArgs e)
        {
          CheckEmptyList();
        }

        void CheckEmptyList()
        {
          if (mListView.ItemsSource is IEnumerable<BaseFeedModel> feedItems)
          {
            // The status view shows only when the source is a BaseFeedModel sequence with no
            // items; any other source hides it.
            StatusView.IsVisible = feedItems.Count() == 0;
          }
          else
          {
            StatusView.IsVisible = false;
          }
        }
        
        public void PageCallback(object model)
        { 
          if (model is EmptyModel emptyModel)
          {
            if (emptyModel.EmptyType == EmptyType.LOADING)
              mListView.IsRefreshing = false;

            CheckEmptyList();
            StatusView.SetModel(emptyModel);
          }
        }
      
        protected override void OnSizeAllocated (double width, double height)
        {
          base.OnSizeAllocated (width, height);
          // The stored size starts at 0, so the first allocation always applies; later calls with
          // an unchanged size are skipped.
          if (width != this.width || height != this.height)
          {
            this.width = width;
            this.height = height;
      
            if (height > width)
            {// portrait
              mListView.WidthRequest = width;
              StatusView.WidthRequest = width;
            }
            else
            {// landscape
              // In landscape, for example 900 by 600, the list gets 600 and the status view 450.
              mListView.WidthRequest = width/1.5;
              StatusView.WidthRequest = width/2;
            }
          }
        }
      
        protected override void OnAppearing()
        {
          base.OnAppearing();

          if (ViewModel != null && ViewModel.CanLoadMore && !ViewModel.IsBusy && ViewModel.FeedItems.Count <= 0)
          {
           ViewModel.LoadItemsCommand.Execute(null);
          }
        }
    }
}
