/*
 * Plays a guide's video through a VideoViewModel bound to VideoView, and holds playback behind a
 * headphone prompt when the content requires earphones and none are connected. The view model is
 * created only when the content is a VideoContent with a non-blank URL; otherwise ViewModel is
 * null. The host calls GuideContentShown, GuideContentHidden and GuideContentClosed as the item
 * appears or leaves: Shown subscribes to headset changes and Hidden unsubscribes. VideoView state
 * changes and size allocation both drive the floating navigation through the item's LayoutCommand,
 * hiding it during landscape playback and showing it otherwise.
 */
namespace LannoLix.BeaconGuide
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using LannoLix.Common.ViewModels;
    using LannoLix.Portable;
    using Forum.Models.Guide;
    using LannoLix.Common.Resources;
    using LannoLix.Util.Helpers;
    using Rox;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using LannoLix.Common;
    using LannoLix.Models;

    public partial class GuideDetailViewVideo : ContentView
    {
        /// <summary>
        /// Null when Init created no view model. GuideContentShown and UpdateVideoLayout return
        /// early in that case; the other members use it directly and so expect a view model.
        /// </summary>
        private VideoViewModel ViewModel => BindingContext as VideoViewModel;

        /// <summary>
        /// Start at zero, so the first real allocation always counts as a size change and triggers
        /// a layout.
        /// </summary>
        private double width = 0;
        private double height = 0;
        /// <summary>
        /// Refreshed on every size allocation and false before the first one, so layout and state
        /// handling treat the view as landscape until then.
        /// </summary>
        private bool isPortrait = false;

        private VideoStateType state = VideoStateType.VideoStateIsNull;
        
        /// <summary>
        /// Set only by the GuideViewItem constructor; with the other constructor it stays null, and
        /// every ?. call skips the navigation commands.
        /// </summary>
        private GuideViewItem viewItem;

        public GuideDetailViewVideo(GuideViewItem item)
        {
            viewItem = item;
            Init(item.DisplayContent);
        }

        public GuideDetailViewVideo(GuideDisplayContent guideContent)
        {
            Init(guideContent);
        }

        private void Init(GuideDisplayContent guideContent)
        {
            InitializeComponent();

            // Load content image
            BlockContentView.ImageSource = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_IMAGE_CONNECT_HEADPHONES);
            BlockContentView.TextSource = TextRes.Guide_ConnectEarPhones;

            // Load play button image
            BigPlayButton.Source = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_IMAGE_BIG_PLAY_BUTTON);

            // Content that isn't VideoContent, or has a blank URL, leaves BindingContext unset.
            if (guideContent.GetContent() is VideoContent videoContent && !string.IsNullOrWhiteSpace(videoContent.Url))
            {
                // Example for AutoStart: AutoStart true, RequireEarphones true and no headset
                // gives false, so playback waits for the user; with a headset or without the
                // requirement it stays true.
                BindingContext = new VideoViewModel(VideoView)
                {
                    // Autoplay if set and not required earphones or autoply with earphones connected
                    AutoStart = videoContent.AutoStart && (!guideContent.RequireEarphones || (guideContent.RequireEarphones && Settings.IsAudioHeadsetConnected)),
                    LoopPlay = videoContent.AutoRepeat,
                    RequireEarphones = guideContent.RequireEarphones,
                    ShowController = true, // Set initially to true, so it gets shown with first click
                    Title = guideContent.Title,
                    Description = string.IsNullOrEmpty(videoContent.LongDescription) ? guideContent.Description : videoContent.LongDescription,
                    EntrySource = videoContent.Url,
                    Status_Playing = TextRes.Media_Status_Playing,
                    Status_Paused = TextRes.Media_Status_Paused,
                    Status_Stopped = TextRes.Media_Status_Stopped,
                    Status_Buffering = TextRes.Media_Status_Buffering,
                    Status_Error = TextRes.Media_Status_Error,
                };
            }

            // Subscribed even when no view model was created.
            VideoView.PropertyChanged += OnVideoStatePropertyChanged;
        }

        private void OnVideoStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only VideoState notifications are handled; every other property change is ignored.
            if (e.PropertyName.Equals("VideoState"))
            {
                state = VideoView.VideoState;
                switch (state)
                {
                    case VideoStateType.VideoStateIsPlaying:
                        // Playback that begins while the item isn't shown is paused right away.
                        // GuideContentHidden and GuideContentClosed set IsVisible to false for
                        // this.
                        if (!ViewModel.IsVisible)
                        {
                            VideoView.Pause();
                        }
                        else
                        {
                            ViewModel.ShowController = true;

                            // The earphone rule is checked again on each start, because the
                            // headset may have been removed since the view model was built. In
                            // that case the blocker replaces the controller and playback pauses.
                            if (!Settings.IsAudioHeadsetConnected && ViewModel.RequireEarphones)
                            {
                                BlockContentView.IsVisible = true;
                                ViewModel.ShowController = false;
                                VideoView.Pause();
                            }
                            else
                            {
                                // Navigation is hidden only in landscape while the big play button
                                // is hidden, matching UpdateVideoLayout.
                                if (!isPortrait && !ViewModel.PlayVisible)
                                    viewItem?.LayoutCommand?.Execute("Hide_Floating_Navigation");
                            }
                        }
                        break;

                    // Pausing or finishing brings the navigation back, so the user can leave the
                    // video.
                    case VideoStateType.VideoStateIsPaused:
                    case VideoStateType.VideoStateIsFinished:
                        viewItem?.LayoutCommand?.Execute("Show_Floating_Navigation");
                        break;

                    case VideoStateType.VideoStateIsBuffering:
                        if (!isPortrait && !ViewModel.PlayVisible)
                            viewItem?.LayoutCommand?.Execute("Hide_Floating_Navigation");
                        break;

                    // Errors stop playback instead of pausing it.
                    case VideoStateType.VideoStateIsError:
                        viewItem?.LayoutCommand?.Execute("Show_Floating_Navigation");
                        VideoView.Stop();
                        break;
                }
            }
        }

        private void Settings_IsAudioHeadsetConnectedChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ViewModel.RequireEarphones)
            {
                // The view updates are posted to the main thread instead of running inside the
                // handler.
                Device.BeginInvokeOnMainThread(() => 
                {
                    // The blocker is visible exactly while no headset is connected. Reconnecting
                    // only restores the controller; playback resumes when the user presses play.
                    BlockContentView.IsVisible = !Settings.IsAudioHeadsetConnected;
                    if (!Settings.IsAudioHeadsetConnected)
                    {
                        VideoView.Pause();
                        ViewModel.ShowController = false;
                        ViewModel.PlayVisible = true;
                    }
                    else
                    {
                        ViewModel.ShowController = true;
                    }
                });
            }
        }

        public void GuideContentClosed()
        {
            // Setting IsVisible first means any later Playing state is paused by the state
            // handler.
            ViewModel.IsVisible = false;
            VideoView.Stop();
        }

        public void GuideContentShown()
        {
            if (ViewModel == null) return;

            // Removing before adding keeps one subscription when Shown is called repeatedly.
            Settings.IsAudioHeadsetConnectedChanged -= Settings_IsAudioHeadsetConnectedChanged;
            Settings.IsAudioHeadsetConnectedChanged += Settings_IsAudioHeadsetConnectedChanged;
            ViewModel.IsVisible = true;
            if (ViewModel.AutoStart)
            {
                // AutoStart was computed at construction, so the headset is checked again here;
                // when it's missing, only the blocker is shown and nothing starts.
                if (!Settings.IsAudioHeadsetConnected && ViewModel.RequireEarphones)
                {
                    BlockContentView.IsVisible = true;
                }
                else
                {
                    // The big play button is hidden before starting, so that the Playing handler
                    // can hide the navigation in landscape.
                    ViewModel.PlayVisible = false;
                    VideoView.Start();
                }
            }else 
                ViewModel.ShowController = true;
        }

        public void GuideContentHidden()
        {
            // Restoring PlayVisible brings back the big play button for when the item is shown
            // again.
            Settings.IsAudioHeadsetConnectedChanged -= Settings_IsAudioHeadsetConnectedChanged;
            ViewModel.IsVisible = false;
            ViewModel.ShowController = false;
            VideoView.Pause();
            ViewModel.PlayVisible = true;
        }

    #region Layout

        internal void UpdateVideoLayout(double width, double height)
        {
            if (ViewModel == null) return;

            // In landscape the video row takes all the space and the second row collapses to zero
            // height.
            if (!isPortrait)
            {
                // Hide navbar and footer
                viewItem?.LayoutCommand?.Execute(ViewModel.PlayVisible ? "Show_Floating_Navigation" : "Hide_Floating_Navigation");

                // Fullscreen
                VideoContent.RowDefinitions.Clear();
                VideoContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                VideoContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0, GridUnitType.Absolute) });
            }
            else
            {
                // Show navbar and footer
                viewItem?.LayoutCommand?.Execute("Show_Floating_Navigation");

                VideoContent.RowDefinitions.Clear();
                // In portrait the two star rows split the height evenly, for example 400 and 400
                // of 800.
                VideoContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
                VideoContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(0.5, GridUnitType.Star) });
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Measured height is larger than width -> Portrait
            this.isPortrait = height > width;

            // isPortrait is updated before this check, but layout only reruns when the size
            // changes. Example: 400x800 is portrait; rotating to 800x400 changes the size and
            // gives the landscape layout.
            if (width != this.width || (height != this.height))
            {
                // Save size
                this.width = width;
                this.height = height;

                UpdateVideoLayout(width, height);
            }
        }
    #endregion
    }
}
