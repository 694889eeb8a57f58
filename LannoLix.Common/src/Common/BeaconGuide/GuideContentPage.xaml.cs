/*
 * Builds a guide page around one GuideViewItem. The constructor picks a content view from the
 * item's view type and, for detail items, from its content type. It may add a native share toolbar
 * button, then installs the view either directly or wrapped in a FloatingNavigationView. Callers
 * then drive the page with UpdateGuidePageContent and UpdateGuideState; both locate the inner
 * content view through GetContentView and forward shown, hidden and closed states to whichever
 * concrete view type it is. When the floating wrapper exists, the item's LayoutCommand routes
 * string layout messages back to OnLayoutStateChanged.
 */
using System;
using Xamarin.Forms;
using LannoLix.BeaconGuide;
using LannoLix.Common.Helpers;
using LannoLix.Portable;
using LannoLix.Common;
using LannoLix.Common.Resources;
using Forum.Models;

namespace LannoLix.Common.BeaconGuide
{
	public partial class GuideContentPage : ContentPage
	{
		public GuideViewItem GuideViewItem { get; internal set; }

        /// <summary>
        /// Copied from the item in the constructor; Main is also the fallback branch of the view
        /// selection below.
        /// </summary>
        protected GuideViewType viewType = GuideViewType.Main;

        public GuideContentPage (GuideViewItem item)
		{
			InitializeComponent ();
			GuideViewItem = item;
            viewType = item.ViewType;

            Title = item.Title;
            IconImageSource = item.Icon;

            ContentView view;
            // Selection falls back to GuideMainView whenever nothing more specific fits: a Game
            // item without GameData, a Detail item whose content type is not Text, Video, Video360
            // or Audio, and any unlisted view type.
            switch (viewType)
            {
                case GuideViewType.Map:
                    view = new GuideMapView(item);
                    break;
                case GuideViewType.Game:
                    if (item.GameData != null)
                        view = new GuideDetailViewGame(item);
                    else
                        view = new GuideMainView(item);
                    break;
                case GuideViewType.Detail:
                    switch (GuideViewItem.ContentType)
                    {
                        case ContentType.Text:
                            view = new GuideDetailViewHtml(item); 
                            break;
                        case ContentType.Video:
                            view = new GuideDetailViewVideo(item); 
                            break;
                        case ContentType.Video360:
                            view = new GuideDetailViewVideo360(item);
                            break;
                        case ContentType.Audio:
                            view = new GuideDetailViewAudio(item);
                            break;
                        default:
                            view = new GuideMainView(item);
                            break;
                    }
                    break;
                case GuideViewType.Main:
                default:
                    view = new GuideMainView(item);
                    break;
            }

            // create native page actions (eg. APP - Share Action)
            if (NavigationPage.GetHasNavigationBar(this) &&
                item.HasNativeTitlebar &&
                viewType == GuideViewType.Detail)
            {
                // This loop runs only when the page shows a navigation bar, the item asks for a
                // native title bar and the view type is Detail. Among visible actions with a
                // non-blank name, only "TapActionShareContent" becomes a toolbar button; other
                // actions are left untouched.
                foreach (TapAction pageAction in item.TapPageActions)
                {
                    if(pageAction.IsVisible && 
                       !string.IsNullOrWhiteSpace(pageAction.Action))
                    {
                        // Create native Share Action
                        if (pageAction.Action.Equals("TapActionShareContent"))
                        {
                            // iOS gets its own share icon, and every other platform uses the
                            // Android icon that matches the current theme. Tapping the button
                            // passes the action name to the item's TapCommand, so the owner of
                            // that command does the actual sharing.
                            var toolbarItem = new ToolbarItem
                            {
                                IconImageSource = Device.RuntimePlatform == "iOS" ? Constants.ICON_SHARE_IOS : AppConfigResources.IsDarkTheme ? Constants.ICON_SHARE_ANDROID_DARK : Constants.ICON_SHARE_ANDROID_LIGHT,
                                Text = TextRes.Label_Action_Item_Share,
                                Command = new Command(() =>
                                {
                                    item.TapCommand?.Execute(pageAction.Action);
                                })
                            };

                            ToolbarItems.Add(toolbarItem);
                            // This changes the TapAction object held by the item, so the hidden
                            // state outlasts this page and is seen by any later reader of
                            // item.TapPageActions.
                            pageAction.IsVisible = false;
                        }
                    }
                }
            }

            // Runs after the toolbar setup, so toolbar items exist before the content is
            // installed.
            SetContentView(item, view);
		}

        /// <summary>
        /// Returns the view that does the guide content work. That is the page Content itself, or,
        /// when Content is a FloatingNavigationView, the Content of its child ContentView found
        /// under FloatingNavigationContentViewName. The result is null if Content is unset or that
        /// child is not found.
        /// </summary>
        private View GetContentView()
        {
            View result = null;

            result = Content;

            if (Content is FloatingNavigationView)
            {
                result = (Content as FloatingNavigationView).FindByName<ContentView>(FloatingNavigationView.FloatingNavigationContentViewName)?.Content;
            }

            return result;
        }

        /// <summary>
        /// Null whenever the content was installed without the floating wrapper, which is why every
        /// caller uses ?.
        /// </summary>
        protected FloatingNavigationView GetFloatingNavigationView()
        {
            return Content as FloatingNavigationView;
        }

        /// <summary>
        /// Handler for the item's LayoutCommand, attached only when floating navigation is enabled.
        /// The argument is compared against fixed message strings, and each match maps to one call
        /// on the floating view. Anything else, including null and non-string values, does nothing.
        /// </summary>
        private void OnLayoutStateChanged(object s)
        {
            if ("Hide_Floating_Navigation".Equals(s))
            {
                GetFloatingNavigationView()?.ToggleNavigation(false);
            }

            if ("Show_Floating_Navigation".Equals(s))
            {
                GetFloatingNavigationView()?.ToggleNavigation(true);
            }

            if ("Toggle_Page_Actionbar".Equals(s))
            {
                GetFloatingNavigationView()?.TogglePageActionBar();
            }

            if ("Show_Page_Is_Loading".Equals(s))
            {
                GetFloatingNavigationView()?.TogglePageIsLoading(true);
            }

            if ("Hide_Page_Is_Loading".Equals(s))
            {
                GetFloatingNavigationView()?.TogglePageIsLoading(false);
            }
        }

        /// <summary>
        /// Drives map updating and content animation for a state change. Shown acts on the layout
        /// views and map view checked below, Hidden stops map updates, and Closed also clears drawn
        /// map data. Only Shown brings the floating navigation back.
        /// </summary>
        public void UpdateGuidePageContent(GuideDetailState state)
        {
            bool shouldShowFloatingNavigation = false;
            View view = GetContentView();

            switch (state)
            {
                case GuideDetailState.Shown:
                    shouldShowFloatingNavigation = true;

                    if ((view is VPLayoutContentView) ||
                        view is GuideMainView)
                    {
                        var contentView = view as VPLayoutContentView;
                        contentView.StartContentAnimation();
                    }

                    if (view is GuideMapView)
                    {
                        var mapView = view as GuideMapView;
                        mapView.StartUpdatingMapView();
                    }

                    break;

                case GuideDetailState.Hidden:

                    if (view is GuideMapView)
                    {
                        var mapView = view as GuideMapView;
                        mapView.StopUpdatingMapView();
                    }

                    break;

                case GuideDetailState.Closed:

                    if (view is GuideMapView)
                    {
                        var mapView = view as GuideMapView;
                        mapView?.StopUpdatingMapView();
                        mapView?.RemoveAllDrawnMapData();
                    }

                    break;
            }

            if (shouldShowFloatingNavigation)
                GetFloatingNavigationView()?.ShowNavigation();
        }

        /// <summary>
        /// Forwards the lifecycle state to the content view's own hooks, and does nothing before
        /// Content is set. The type checks run in order: audio, video, HTML, then
        /// IVpContentViewHelper. A view matching an earlier type therefore never gets the interface
        /// calls. Only the audio view receives force on Closed.
        /// </summary>
        public void UpdateGuideState(GuideDetailState state, bool force = false)
        {
            if (Content == null)
                return;

            bool shouldShowFloatingNavigation = false;

			// Shown is the only state that asks for the floating navigation by default; the video
			// branch can override that.
			switch (state)
			{
                case GuideDetailState.Shown:
                    shouldShowFloatingNavigation = true;
                    break;
				case GuideDetailState.Hidden:
                    break;
				case GuideDetailState.Closed:
                    break;
			}

            View view = GetContentView();

            if (view is GuideDetailViewAudio)
            {
                var audioView = view as GuideDetailViewAudio;
                switch (state)
                {
                    case GuideDetailState.Shown:
						audioView.GuideContentShown();
                    break;
                    case GuideDetailState.Hidden:
						audioView.GuideContentHidden();
                    break;
                    case GuideDetailState.Closed:
						audioView.GuideContentClosed(force);
                    break;
                }
            }
            else if (view is GuideDetailViewVideo)
            {
                var videoView = view as GuideDetailViewVideo;
				switch (state)
				{
					case GuideDetailState.Shown:
						// On Shown, a video turns the page background black and shows floating
						// navigation only in portrait. For example, a 400 by 800 allocation gives
						// IsPortrait true and ShowNavigation is called, while 800 by 400 skips the
						// call.
						BackgroundColor = Color.Black;
						videoView.GuideContentShown();
                        shouldShowFloatingNavigation = IsPortrait;
                    break;
					case GuideDetailState.Hidden:
						videoView.GuideContentHidden();
						break;
					case GuideDetailState.Closed:
						videoView.GuideContentClosed();
						break;
				}
            }
            else if (view is GuideDetailViewHtml)
            {
                var htmlView = view as GuideDetailViewHtml;
                switch (state)
                {
                    case GuideDetailState.Shown:
                        htmlView.GuideContentShown();
                        break;
                    case GuideDetailState.Hidden:
                        htmlView.GuideContentHidden();
                        break;
                    case GuideDetailState.Closed:
                        htmlView.GuideContentClosed();
                        break;
                }
            } 
            else if (view is IVpContentViewHelper)
            {
                var vpContentView = view as IVpContentViewHelper;
                switch (state)
                {
                    case GuideDetailState.Shown:
                        vpContentView.OnViewAppearing();
                        break;

                    case GuideDetailState.Hidden:
                        vpContentView.OnViewDisappearing();
                        break;

                    case GuideDetailState.Closed:
                        vpContentView.OnNavigateBack();
                        break;
                }
            }

            if (shouldShowFloatingNavigation)
                GetFloatingNavigationView()?.ShowNavigation();
        }

		private void SetContentView(View view)
		{
			Content = view;
		}

		/// <summary>
		/// When the item wants floating navigation, LayoutCommand is hooked to OnLayoutStateChanged
		/// before the wrapper is built, and the view is placed inside a FloatingNavigationView. If
		/// building the wrapper throws, the exception is swallowed and the plain view becomes the
		/// content, with LayoutCommand still assigned.
		/// </summary>
		private void SetContentView(GuideViewItem item, ContentView view)
		{
			if (item.HasFloatingNavigation)
			{
                item.LayoutCommand = new Command(OnLayoutStateChanged);
				try
				{
                    Content = new FloatingNavigationView(item, view);
					return;
				}
				catch (Exception)
				{
				}
			}

			Content = view;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

            GetContentView();
        }

        /// <summary>
        /// Updated on every size allocation and read by UpdateGuideState to decide on floating
        /// navigation for video.
        /// </summary>
        protected bool IsPortrait { get; set; } = false;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Only strictly taller than wide counts as portrait, so a square size reads as
            // landscape.
            IsPortrait = height > width;
            GetContentView();
        }
    }
}
