/*
 * A guide detail page that adds a share button to the toolbar and reports the page's visibility
 * through guide states. The share command keeps at most one cancellation source at a time, and
 * leaving the page cancels it. On appearing, the item is marked shown, and on iOS the page listens
 * for the app moving to the background so it can mark the item hidden. On disappearing, the item
 * is marked closed for iOS video or hidden otherwise, and the listener is removed. For video and
 * image items, each size change sets the navigation bar and container area to match the
 * orientation.
 */
using System;
using System.Threading;
using LannoLix.Common.Helpers;
using LannoLix.Common.Resources;
using LannoLix.Portable;
using Xamarin.Forms;

namespace LannoLix.Common.BeaconGuide.Pages
{
    public class ExhibitionContentPage : GuideContentPage
    {
        CancellationTokenSource RunningPageRequestTask { get; set; }

        public ExhibitionContentPage(GuideViewItem item)
              : base(item)
        {
            ToolbarItem shareItem = new ToolbarItem
            {
                IconImageSource = Device.RuntimePlatform == Device.iOS ? Constants.ICON_SHARE_IOS : AppConfigResources.IsDarkTheme ? Constants.ICON_SHARE_ANDROID_DARK : Constants.ICON_SHARE_ANDROID_LIGHT,
                Text = TextRes.Label_Action_Item_Share,
                Command = new Command(async () =>
                {
                    // A non-null source means a share is running, so a second tap returns without
                    // starting another one.
                    if (RunningPageRequestTask != null) return;

                    RunningPageRequestTask = new CancellationTokenSource();
                    await ShareHelper.ShareContent(LannoLixImpl.RootConfiguration?.AppLocalization?.Name, item?.DisplayContent, Forum.Models.AppPage.GuideDetails, RunningPageRequestTask.Token);
                    // Clearing it after the await lets the next tap share again.
                    RunningPageRequestTask = null;
                })
            };
            ToolbarItems.Add(shareItem);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            UpdateGuideState(LannoLix.BeaconGuide.GuideDetailState.Shown);
            

            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                // Removing the handler before adding it leaves exactly one subscription, so
                // repeated appearances do not make the handler run more than once.
                LannoLixImpl.AppIsInBackgroundChanged -= IOSLifeCycleEventChanged;
                LannoLixImpl.AppIsInBackgroundChanged += IOSLifeCycleEventChanged;
            }
        }

        void IOSLifeCycleEventChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (LannoLixImpl.AppIsInBackground)
            {
                // The state update is queued onto the main thread, whichever thread raised the
                // event.
                Device.BeginInvokeOnMainThread(() => UpdateGuideState(LannoLix.BeaconGuide.GuideDetailState.Hidden));
            }
        }

        protected override void OnDisappearing()
        {
            RunningPageRequestTask?.Cancel();
            RunningPageRequestTask = null;

            // An iOS video item is reported as closed rather than hidden.
            if (Device.RuntimePlatform.Equals(Device.iOS) && GuideViewItem?.ContentType == Forum.Models.ContentType.Video)
                UpdateGuideState(LannoLix.BeaconGuide.GuideDetailState.Closed);
            else
            	UpdateGuideState(LannoLix.BeaconGuide.GuideDetailState.Hidden);

            // Removing a handler that was never added does nothing, so this also runs on other
            // platforms without harm.
            LannoLixImpl.AppIsInBackgroundChanged -= IOSLifeCycleEventChanged;
            base.OnDisappearing();
        }
      

        void SetFullScreen()
        {
            // In portrait the navigation bar and container area stay. In landscape the bar is
            // hidden and the container area is ignored.
            if (IsPortrait)
            {
                IgnoresContainerArea = false;
                NavigationPage.SetHasNavigationBar(this, true);
            } else
            {
                IgnoresContainerArea = true;
                NavigationPage.SetHasNavigationBar(this, false);
            }
        }

        protected override void OnSizeAllocated(double width, double height) 
        {
            base.OnSizeAllocated(width, height);
            // Only video and image items switch layout; other content types keep their layout at
            // every size.
            if (GuideViewItem?.ContentType == Forum.Models.ContentType.Video || GuideViewItem?.ContentType == Forum.Models.ContentType.Image)
            {
                SetFullScreen();
            }
          
        }
    }
}
