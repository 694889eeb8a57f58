/*
 * A Xamarin.Forms list page of exhibitions and exhibition items, backed by an ExhibitionsViewModel
 * that holds the items, the current language and audience, and a LoadItemsCommand. Tapping an
 * exhibition either opens its only item directly or pushes a nested ExhibitionsPage that lists its
 * items. Tapping an item opens a detail page, or a tabbed page when an active game has a task for
 * that content. Each time the page appears, LoadExhibitions reloads items only if the list is
 * empty or the language or audience has changed. If RegisterConfigurationChangedHandler returns
 * true, loading is deferred until OnForumConfigurationChanged retries it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using LannoLix.Util.Helpers;
using LannoLix.Common;
using LannoLix.Common.Resources;
using Forum.Models.AppConfig;
using LannoLix.Models;
using Forum.Positioning;
using LannoLix.Common.Data;
using Forum.Models.Guide;
using Forum.Models.GameApi;
using LannoLix.Common.Helpers;
using LannoLix.Common.BeaconGuide.Helpers;

namespace LannoLix.Portable.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExhibitionsPage : Pages.ContentListPage
	{
		/// <summary>
		/// The most recently opened content page; it is replaced each time OpenContentPage
		/// navigates.
		/// </summary>
		private Xamarin.Forms.Page CurrentExhibitionContentPage;

		/// <summary>
		/// Null whenever BindingContext is not an ExhibitionsViewModel, which OnAppearing and
		/// LoadExhibitions check before using it.
		/// </summary>
		ExhibitionsViewModel ViewModel
		{
			get
			{
				return BindingContext as ExhibitionsViewModel;
			}
		}

		public ExhibitionsPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The root page passes only pageInfo; a nested page also gets the exhibition's items as
		/// data and the exhibition's id.
		/// </summary>
		public ExhibitionsPage(PageConfig pageInfo, List<GuideDisplayContent> data = null, int? exhibitionId = null)
		{
			InitializeComponent();

			// Binding Data:
			BindingContext = new ExhibitionsViewModel(pageInfo, new Command(PageCallback), data, exhibitionId);

			ListView listView = GetListView();

			Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ListView.SetIsFastScrollEnabled(listView.On<Xamarin.Forms.PlatformConfiguration.Android>(), false);

			listView.ItemTapped += Handle_ItemTapped;

			// ToolbarItems:

			if (LannoLixImpl.IsAudienceSelectionAvailable())
			{
				// After the audience dialog closes, items reload only if the global audience now
				// differs from the view model's, so dismissing the dialog without a change causes
				// no reload.
				var ti = new ToolbarItem
				{
					Text = TextRes.Label_Action_Audiences,
					IconImageSource =
					(Device.RuntimePlatform == "iOS" || AppConfigResources.IsDarkTheme)
					? Constants.PLATFORM_ICON_AUDIENCE_DARK
					: Constants.PLATFORM_ICON_AUDIENCE_LIGHT,
					Command = new Command(async () =>
					{
						await GuideContentHelper.ShowAllContentAudienceDialog();

						if (ViewModel.Audience != LannoLixImpl.ContentAudience)
						{
							ViewModel.Audience = LannoLixImpl.ContentAudience;
							ViewModel.LoadItemsCommand.Execute(null);
						}
					})
				};

				ToolbarItems.Add(ti);
			}

			// Same pattern as the audience item: reload only when the dialog leaves a different
			// global content language.
			if (LannoLixImpl.IsLanguageSelectionAvailable())
			{
				var ti = new ToolbarItem
				{
					Text = TextRes.Label_Action_Languages,
					IconImageSource =
					(Device.RuntimePlatform == "iOS" || AppConfigResources.IsDarkTheme)
					? Constants.PLATFORM_ICON_LANGUAGE_DARK
					: Constants.PLATFORM_ICON_LANGUAGE_LIGHT,
					Command = new Command(async () =>
					{
						await GuideContentHelper.ShowAllContentLanguagesDialog();

						if (ViewModel.Language != LannoLixImpl.ContentLanguage)
						{
							ViewModel.Language = LannoLixImpl.ContentLanguage;
							ViewModel.LoadItemsCommand.Execute(null);
						}
					})
				};

				ToolbarItems.Add(ti);
			}
		}

		/// <summary>
		/// IsBusy blocks repeated taps while a navigation starts; OnAppearing clears it when the
		/// page shows again.
		/// </summary>
		public void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (!IsBusy)
			{
				if (e.Item is GuideDisplayContent content)
				{
					IsBusy = true;

					var data = content.DisplayItem;

					if (data is Exhibition exh)
					{
						// An exhibition with exactly one item skips the intermediate list. With
						// Items.Count == 1 that item opens directly, while 0 or 3 items push a
						// nested page.
						if (exh?.Items.Count == 1 && exh?.Items.First() is ExhibitionItem exhibitionItem)
						{
							OpenContentPage(new GuideDisplayContent(exhibitionItem, ViewModel.Language, ViewModel.Audience));
						}
						else
						{
							var guideDataItems = new List<GuideDisplayContent>();

							foreach (var ei in exh?.Items)
							{
								guideDataItems.Add(new GuideDisplayContent(ei, ViewModel.Language, ViewModel.Audience));
							}

							var pageInfoExhibition = AppConfigHelper.CreateExhibitionPageConfig(
								exh, ViewModel.PageInfo);

							// Navigation is posted to the main thread; the new page gets a page
							// config derived from this page's config and the exhibition.
							Device.BeginInvokeOnMainThread(async () =>
								await LannoLixImpl.NavigateToPageAsync(this, new ExhibitionsPage(
									pageInfoExhibition, guideDataItems, exh.Id)));
						}
					}
					else if (data is ExhibitionItem)
						OpenContentPage(content);

					// Clearing the selection removes the highlight and lets the same row be tapped
					// again.
					if (sender is ListView lv)
						lv.SelectedItem = null;
				}
			}
		}

		/// <summary>
		/// Builds a detail GuideViewItem and opens ExhibitionContentPage by default. A
		/// ContentTabbedPage is opened instead only when content is allowed, the item is not marked
		/// SkipGameTaskCheck, an active game has GameTasksMaxCount &gt; 0, and the display has an
		/// active game task.
		/// </summary>
		private async void OpenContentPage(GuideDisplayContent guideContent)
		{
			if (guideContent != null)
			{
				var guideViewItem = new GuideViewItem
				{
					ViewType = GuideViewType.Detail,
					DisplayContent = guideContent,

					Title = guideContent.Title
				};

				var appConfig = LannoLixImpl.GetCurrentAppConfig();

				if (appConfig is VenueConfiguration venueConfig)
				{
					var allowContent = venueConfig.AlwaysAllowContent;

					// In test mode a stored setting overrides the venue flag, with the venue value
					// as its default.
					if (LannoLixImpl.IsAppInTestMode)
						allowContent = Settings.GetBoolValue(Constants.OnAppTestModeGuideAlwaysAllowContent,
							allowContent);

					if (allowContent && !guideContent.SkipGameTaskCheck &&
						LannoLixImpl.ActiveGame != null &&
						LannoLixImpl.ActiveGame.IsActive && LannoLixImpl.ActiveGame.GameTasksMaxCount > 0)
					{
						// A non-null but empty GameTasks list triggers a lookup behind a loading
						// popup. The game is fetched if its tasks aren't loaded, the task for this
						// content is found, and the item is reloaded through the task's first
						// display.
						if (guideContent.Content?.GameTasks != null && guideContent.Content.GameTasks.Count == 0)
						{
							var loadingPage =
								LannoLixImpl.GetConfigThemedLoadingPage(
									TextHelper.FormatText(TextRes.Page_Loading, "", "...", true));

							await loadingPage.ShowPopup(true, false);

							if (LannoLixImpl.ActiveGame.GameTasks == null)
								await GameHelper.GetGame(LannoLixImpl.ActiveGame.Id, LannoLixImpl.ContentLanguage.Id, LannoLixImpl.ContentAudience?.Id);

							var gameTask = LannoLixImpl.ActiveGame?.GameTasks.FirstOrDefault(g => g.ContentId == guideContent.Content.Id);
							var taskDisplay = gameTask?.Displays.FirstOrDefault();

							if (taskDisplay != null)
							{
								loadingPage.LoadingText(TextRes.Page_Loading_Games);

								var webApiResult = await GuideContentHelper.GetGuideDisplayExhibitionItem(taskDisplay.Id, LannoLixImpl.ContentLanguage?.Id, LannoLixImpl.ContentAudience?.Id);

								var result = webApiResult;
								webApiResult = null;

								// The loaded item replaces guideContent only on a successful
								// result that is an ExhibitionItem; otherwise the tapped content
								// is kept.
								if (result.Success && result.Data is ExhibitionItem exhItem)
									guideContent = new GuideDisplayContent(exhItem, LannoLixImpl.ContentLanguage, LannoLixImpl.ContentAudience);

								result = null;
							}

							// The result is written back to the list row with the same ContentId
							// and ExhibitionItemId. If the loaded content has tasks, it is stored
							// in that row; otherwise the row is marked SkipGameTaskCheck, so later
							// taps skip this lookup.
							var viewGuideContentItem =
								ViewModel?.Items?.FirstOrDefault(g => g.ContentId == guideContent.ContentId && g.ExhibitionItemId == guideContent.ExhibitionItemId);

							if (viewGuideContentItem != null)
							{
								if (guideContent.Content.GameTasks.Count > 0)
									viewGuideContentItem.Content = guideContent.Content;
								else
									viewGuideContentItem.SkipGameTaskCheck = true;
							}

							await loadingPage.ClosePopup(true);

							loadingPage = null;
							gameTask = null;
							taskDisplay = null;
							viewGuideContentItem = null;
						}

						if (GameHelper.CheckIfDisplayHasActiveGameTask(guideContent))
						{
							CurrentExhibitionContentPage = new Common.Pages.ContentTabbedPage(guideContent);

							await LannoLixImpl.NavigateToPageAsync(this, CurrentExhibitionContentPage);

							return;
						}
					}
				}

				// Reached when no game-task page was opened above.
				CurrentExhibitionContentPage =
					new Common.BeaconGuide.Pages.ExhibitionContentPage(guideViewItem);

				await LannoLixImpl.NavigateToPageAsync(this, CurrentExhibitionContentPage);
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (ViewModel != null)
			{
				// A nested page, one with an exhibition id, enables back navigation.
				if (ViewModel.ExhibitionId.HasValue)
					Settings.CanNavigateBack = true;

				IsBusy = false;
			}

			if (GetListView()?.SelectedItem != null)
				GetListView().SelectedItem = null;

			LoadExhibitions();
		}

		/// <summary>
		/// Unsubscribing here stops a hidden page from reloading; LoadExhibitions subscribes again
		/// on the next appearance.
		/// </summary>
		protected override void OnDisappearing()
		{
			LannoLixImpl.ForumConfigurationChanged -= OnForumConfigurationChanged;

			base.OnDisappearing();
		}

		/// <summary>
		/// Acts only once GuideConfiguration is non-null. It then unsubscribes itself on the main
		/// thread and retries loading.
		/// </summary>
		private void OnForumConfigurationChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (LannoLixImpl.GuideConfiguration != null)
				Device.BeginInvokeOnMainThread(() =>
				{
					LannoLixImpl.ForumConfigurationChanged -= OnForumConfigurationChanged;

					LoadExhibitions();
				});
		}

		private void LoadExhibitions()
		{
			if (ViewModel == null)
				return;

			if (LannoLixImpl.RegisterConfigurationChangedHandler(OnForumConfigurationChanged))
				return;

			// For example, if the items were loaded in one language and the global content
			// language id has since changed, the ids differ and the list reloads. The audience is
			// compared only when audience selection is available.
			if (!ViewModel.Items.Any() || ViewModel.Language?.Id != LannoLixImpl.ContentLanguage?.Id ||
				(LannoLixImpl.IsAudienceSelectionAvailable() && ViewModel.Audience?.Id != LannoLixImpl.ContentAudience?.Id))
			{
				ViewModel.Language = LannoLixImpl.ContentLanguage;
				ViewModel.Audience = LannoLixImpl.ContentAudience;

				ViewModel.LoadItemsCommand.Execute(null);
			}
		}
	}
}
