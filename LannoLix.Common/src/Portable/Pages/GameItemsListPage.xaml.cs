/*
 * Shows a list of games from a GamesListViewModel built from the page config, and opens a
 * GameDetailsPage when a game is tapped or sent back through PageCallback. The list's header and
 * footer are captured at construction so they can be detached and reattached: the footer (an empty
 * view) shows only while the items source is empty, and the header only in portrait. OnAppearing
 * subscribes to game changes and loads; OnDisappearing undoes both subscriptions.
 */
using System;
using System.Linq;
using Forum.Models.AppConfig;
using LannoLix.Common;
using LannoLix.Common.Helpers;
using LannoLix.Common.Resources;
using LannoLix.Common.ViewModels;
using LannoLix.Util.Helpers;
using Forum.Models.GameApi;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ListView;

namespace LannoLix.Portable.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class GameItemsListPage : ContentPage
	{
		/// <summary>
		/// Hold the header and footer views so they can be restored after being set to null.
		/// </summary>
		private object mHeader, mFooter;
		/// <summary>
		/// Last allocated size, starting at 0; layout is redone only when the size changes.
		/// </summary>
		private double width, height;

		/// <summary>
		/// Null when BindingContext is not a GamesListViewModel, as with the parameterless
		/// constructor.
		/// </summary>
		private GamesListViewModel ViewModel => BindingContext as GamesListViewModel;

		public GameItemsListPage()
		{
			InitializeComponent();
		}

		public GameItemsListPage(PageConfig pageInfo, bool canSolveTasks = true)
		{
			InitializeComponent();

			mHeader = mListView.Header;

			PageInfoViewHeader.SetPadding(new Thickness(0, 0, 0, 2));
			ActiveGameInfoViewHeader.SetMargin(new Thickness(0, 0, 0, 2));

			PageInfoViewStack.SetPadding(new Thickness(0, 0, 2, 0));
			ActiveGameInfoViewStack.SetMargin(new Thickness(0, 0, 2, 0));

			mListView.RowHeight = AppConfigResources.ContentImageListRowHeight;
			mListView.BackgroundColor = ColorHelper.ColorValidateHexColorAndAlpha(pageInfo.PageBackgroundColor, Color.White, 0.7);
			BindingContext = new GamesListViewModel(pageInfo, new Command(PageCallback), LannoLixImpl.ContentLanguage?.Id, LannoLixImpl.ContentAudience?.Id, canSolveTasks);
			
			mListView.On<Xamarin.Forms.PlatformConfiguration.Android>().SetIsFastScrollEnabled(false);
			mListView.ItemTapped += Handle_ItemTapped;
			mFooter = mListView.Footer;
			mListView.ItemAppearing += ItemVisibility;
			mListView.ItemDisappearing += ItemVisibility;
		}

		private void ItemVisibility(object sender, ItemVisibilityEventArgs e)
		{
			CheckEmptyList();
		}

		private void CheckEmptyList()
		{
			// Only an IEnumerable<BaseModel> source is checked; any other source leaves the footer
			// as it is.
			if (mListView.ItemsSource is System.Collections.Generic.IEnumerable<BaseModel> data)
			{
				if (data.Count() == 0) mListView.Footer = mFooter;
				else mListView.Footer = null;
			}
		}

		public void PageCallback(object model)
		{
			if (model is Common.Models.EmptyModel emptyModel)
			{
				CheckEmptyList();
				// The footer is only non-null here when CheckEmptyList found the list empty, so
				// the empty model is applied only then.
				if (mListView.Footer is Common.Views.EmptyView emptyView)
				{
					emptyView.SetModel(emptyModel);
				}

				return;
			}

			if (model is Game game)
			{
				Device.BeginInvokeOnMainThread(async () => await LannoLixImpl.NavigateToPageAsync(this, new GameDetailsPage(GameHelper.GetGameDetailsPageInfo(game, ViewModel?.PageInfo), game, null, ViewModel.CanSolveTasks), null, true, true, true));
			}
		}

		public ListView GetListView()
		{
			return mListView;
		}

		public void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (e.Item is Common.Models.GameViewModel model)
			{
				var game = model.Game;
				PageCallback(game);

				// Clearing the selection removes the row highlight after navigating.
				Settings.CanNavigateBack = true;
				((ListView)sender).SelectedItem = null;
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			// The comparison skips repeated calls with an unchanged size.
			if (width != this.width || height != this.height)
			{
				this.width = width;
				this.height = height;

				if (height > width) // portrait
				{
					LayoutGrid.ColumnDefinitions[0] = new ColumnDefinition { Width = new GridLength(0, GridUnitType.Absolute) };

					// Example: at 400x800 the header gets 800 / 2.5 = 320 and the empty footer
					// 480; on a small iOS screen the header gets 400.
					ViewModel.ListHeaderHeight = height / (LannoLixImpl.IsDeviceScreenSmall && Device.RuntimePlatform == Device.iOS ? 2 : 2.5);

					ActiveGameInfoViewHeader.WidthRequest = width;
					mListView.Header = mHeader;
					if (mFooter is Common.Views.EmptyView v) v.HeightRequest = height - ViewModel.ListHeaderHeight;
				}
				else
				{
					// In landscape the side column takes a star share and the list header is
					// dropped, so the empty footer takes the full height.
					LayoutGrid.ColumnDefinitions[0] = new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) };
					mListView.Header = null;

					ActiveGameInfoViewStack.WidthRequest = width / 2;
					if (mFooter is Common.Views.EmptyView v) v.HeightRequest = height;
				}
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Removing before adding keeps the handler from being attached twice when the page
			// appears again.
			LannoLixImpl.GamesChanged -= ViewModel.OnGamesChanged;
			LannoLixImpl.GamesChanged += ViewModel.OnGamesChanged;
			LoadGames();
		}

		protected override void OnDisappearing()
		{
			LannoLixImpl.GamesChanged -= ViewModel.OnGamesChanged;
			LannoLixImpl.ForumConfigurationChanged -= OnForumConfigurationChanged;

			base.OnDisappearing();
		}

		private void OnForumConfigurationChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Waits for a non-null GuideConfiguration, then unsubscribes and loads once on the
			// main thread.
			if (LannoLixImpl.GuideConfiguration != null) Device.BeginInvokeOnMainThread(() =>
			{
				LannoLixImpl.ForumConfigurationChanged -= OnForumConfigurationChanged;
				LoadGames();
			});
		}

		private void LoadGames()
		{
			// Loading is skipped when RegisterConfigurationChangedHandler returns true, leaving
			// OnForumConfigurationChanged to load later.
			if (ViewModel == null || LannoLixImpl.RegisterConfigurationChangedHandler(OnForumConfigurationChanged)) return;
			ViewModel.LoadItemsCommand.Execute(null);
		}
	}
}
