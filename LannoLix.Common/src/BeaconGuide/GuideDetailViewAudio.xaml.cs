/*
 * Plays one guide audio item inside a Xamarin.Forms view. Init wraps the XAML AudioPlayer element
 * in an AudioViewModel, copies title, description, image, colour and audio settings from the
 * GuideDisplayContent, and restores its saved progress. Button taps, headset changes and the
 * host's show, hide and close calls all go through SetPlaybackButtonState, which sets the player
 * state, status text and button image. While playing, a 200 ms timer runs UpdatePosition, which
 * moves the slider and writes progress back into guideContent so a later show resumes there. The
 * host is expected to call GuideContentShown and GuideContentHidden to attach and detach the
 * headset and slider handlers.
 */
using System;
using System.ComponentModel;
using LannoLix.Common.Controls;
using LannoLix.Common.Helpers;
using LannoLix.Common.Resources;
using LannoLix.Models;
using LannoLix.Portable;
using LannoLix.Portable.Helpers;
using LannoLix.Portable.ViewModels;
using LannoLix.Util.Helpers;
using Forum.Models.Guide;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace LannoLix.BeaconGuide
{
	public partial class GuideDetailViewAudio : ContentView
	{
		/// <summary>
		/// Last allocated size, compared in OnSizeAllocated so the layout is only rebuilt when the
		/// size really changes.
		/// </summary>
		double width;
		double height;
		private bool isPortrait;

		/// <summary>
		/// Its Progress holds the resumable position as a fraction; this view only stores values
		/// strictly between 0 and 1, or resets it to 0.
		/// </summary>
		private GuideDisplayContent guideContent;
		private bool updateLastPosition;
		/// <summary>
		/// Null until Init sets the binding context; UpdateLayout checks for that.
		/// </summary>
		public AudioViewModel ViewModel => BindingContext as AudioViewModel;

		public GuideDetailViewAudio(GuideViewItem item)
		{
			Init(item.DisplayContent);
		}

		public GuideDetailViewAudio(GuideDisplayContent guideContent)
		{
			Init(guideContent);
		}

		/// <summary>
		/// InitializeComponent must run before the named XAML elements are used, and BindingContext
		/// must be set before ViewModel is read further down.
		/// </summary>
		void Init(GuideDisplayContent guideContent)
		{
			this.guideContent = guideContent;

			InitializeComponent();

			var screenInfo = DependencyService.Get<IAppDependencyService>().ScreenInfo;

			guideContent.SetDisplayImageSizeParams(screenInfo.LargestScreenSize(), guideContent.Symbol?.Url);

			BindingContext = new AudioViewModel(AudioPlayer, new Command(PlaybackButtonTapped))
			{
				Title = guideContent.Title,
				Description = guideContent.Description,
				CoverImage = guideContent.DisplayImage,
				IndicatorColor = guideContent.LoadingColor
			};

			BlockContentView.ImageSource = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_IMAGE_CONNECT_HEADPHONES);
			BlockContentView.TextSource = TextRes.Guide_ConnectEarPhones;

			PlaybackPosition.ThumbColor = guideContent.LoadingColor;
			PlaybackPosition.MinimumTrackColor = guideContent.LoadingColor;
			ImageIndicator.Color = guideContent.LoadingColor;
			// On iOS, tapping the slider track jumps to that point instead of requiring a drag.
			PlaybackPosition.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUpdateOnTap(true);

			if (guideContent.GetContent() is AudioContent audio)
			{
				// A non-empty long description replaces the short one set in the initializer
				// above.
				if (!string.IsNullOrEmpty(audio.LongDescription))
					ViewModel.Description = audio.LongDescription;
				ViewModel.AutoStart = audio.AutoStart;
				ViewModel.LoopPlayback = audio.AutoRepeat;
				ViewModel.RequireEarphones = guideContent.RequireEarphones;

				ViewModel.AudioPlayer.Url = audio.Url;

				// Setting both Progress and SeekTo makes the player start at the saved fraction,
				// e.g. 0.4 resumes at 40%.
				ViewModel.AudioPlayer.Progress = guideContent.Progress;
				ViewModel.AudioPlayer.SeekTo = guideContent.Progress;
			}

			// With background playback enabled the view activates at once rather than waiting for
			// the host to call GuideContentShown.
			if (Settings.GetBoolValue("GuideBackgroundPlaybackKey", false))
				GuideContentShown();
		}

		void OnPlaybackPositionValueChanged(object sender, ValueChangedEventArgs e)
		{
			// Skips values that only echo the player's progress. UpdatePosition also detaches this
			// handler while it moves the slider, so only user drags cause a seek.
			if (e.NewValue != e.OldValue && (decimal)e.NewValue != ViewModel.AudioPlayer.Progress)
			{
				ViewModel.AudioPlayer.Progress = (decimal)e.NewValue;
				ViewModel.AudioPlayer.SeekTo = (decimal)PlaybackPosition.Value;

				// Dragging to either end leaves the stored resume position unchanged.
				if (ViewModel.AudioPlayer.Progress > 0 && ViewModel.AudioPlayer.Progress < 1)
					guideContent.Progress = ViewModel.AudioPlayer.Progress;
			}
		}

		/// <summary>
		/// The command parameter comes in as a string and unknown values are ignored. "Play"
		/// toggles: it plays from paused and pauses from any other state.
		/// </summary>
		public void PlaybackButtonTapped(object s)
		{
			switch ((string)s)
			{
				case "Play":
					SetPlaybackButtonState(ViewModel.AudioPlayer.PlaybackState == AudioPlayer.StatePaused ? AudioPlayer.StatePlaying : AudioPlayer.StatePaused);
					break;

				case "Pause":
					SetPlaybackButtonState(AudioPlayer.StatePaused);
					break;

				case "Stop":
					SetPlaybackButtonState(AudioPlayer.StateStopped);
					break;
			}
		}

		/// <summary>
		/// Only items that require earphones react. The work is marshalled to the main thread
		/// because it changes view elements.
		/// </summary>
		void Settings_IsAudioHeadsetConnectedChanged(object sender, PropertyChangedEventArgs e)
		{
			if (ViewModel.RequireEarphones)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					if (!Settings.IsAudioHeadsetConnected)
					{
						/* Make sure block content is shown (regardless of AutoStart) */
						BlockContentView.IsVisible = true;

						/* Make sure player is in paused state */
						SetPlaybackButtonState(AudioPlayer.StatePaused);
					}
					else
					{
						BlockContentView.IsVisible = false;
						// Reconnecting resumes playback only for auto-start items; otherwise the
						// user must press play.
						if (ViewModel.AutoStart)
							SetPlaybackButtonState(AudioPlayer.StatePlaying);
					}
				});
			}
		}

		void SetPlaybackButtonState(PlaybackState state)
		{
			if (guideContent?.GetContent() == null)
				return;

			var audioPlayer = ViewModel.AudioPlayer;
			switch (state)
			{
				case AudioPlayer.StatePlaying:
					// Playing is refused while required earphones are missing: the block overlay
					// is shown and the player state stays unchanged.
					if(!Settings.IsAudioHeadsetConnected && ViewModel.RequireEarphones)
					{
						BlockContentView.IsVisible = true;
					} else {
						// Resumes from the saved fraction before starting.
						if (guideContent.Progress > 0 && guideContent.Progress < 1)
						{
							audioPlayer.Progress = guideContent.Progress;
							audioPlayer.SeekTo = guideContent.Progress;
						}

						if (audioPlayer.PlaybackState != state)
							audioPlayer.PlaybackState = state;
						mediaState.Text = TextRes.Media_Status_Playing;
						ViewModel.UpdatePlaybackButton(PlaybackButtonImage, TextRes.Label_Action_Item_Pause,
							EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_PAUSE));

						// The timer repeats for as long as UpdatePosition returns true.
						Device.StartTimer(TimeSpan.FromMilliseconds(200), UpdatePosition);
					}
					break;

				case AudioPlayer.StatePaused:
					if (audioPlayer.PlaybackState != state)
						audioPlayer.PlaybackState = state;
					mediaState.Text = TextRes.Media_Status_Paused;
					ViewModel.UpdatePlaybackButton(PlaybackButtonImage, TextRes.Label_Action_Item_Play,
						EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_PLAY));
					break;

				// Stop resets all progress to 0 but leaves the player in the paused state.
				case AudioPlayer.StateStopped:
					audioPlayer.Progress = 0;
					audioPlayer.SeekTo = 0;
					guideContent.Progress = 0;
					audioPlayer.PlaybackState = AudioPlayer.StatePaused;
					mediaState.Text = TextRes.Media_Status_Stopped;
					ViewModel.UpdatePlaybackButton(PlaybackButtonImage, TextRes.Label_Action_Item_Play,
						EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_PLAY));
					break;
			}
		}

		/// <summary>
		/// Timer callback. The slider handler is detached while the value is set, so this update is
		/// not taken as a user seek.
		/// </summary>
		bool UpdatePosition()
		{
			PlaybackPosition.ValueChanged -= OnPlaybackPositionValueChanged;
			PlaybackPosition.Value = (double)ViewModel.AudioPlayer.Progress;
			if (ViewModel.AudioPlayer.PlaybackState == AudioPlayer.StatePlaying)
			{
				// Progress of 1 counts as the end. For example, at 1.0 with LoopPlayback on, Stop
				// resets progress to 0 and pauses, then Playing starts again from the beginning.
				if (ViewModel.AudioPlayer.Progress >= 1)
				{
					SetPlaybackButtonState(AudioPlayer.StateStopped);
					guideContent.Progress = 0;
					if (ViewModel.LoopPlayback)
						SetPlaybackButtonState(AudioPlayer.StatePlaying);
				}
				else if(ViewModel.AudioPlayer.Progress > 0 && ViewModel.AudioPlayer.Progress < 1)
					guideContent.Progress = ViewModel.AudioPlayer.Progress;
			}
			PlaybackPosition.ValueChanged += OnPlaybackPositionValueChanged;

			// Returning false ends the timer once the player is no longer playing.
			return ViewModel.AudioPlayer.PlaybackState == AudioPlayer.StatePlaying;
		}

		/// <summary>
		/// With force set, playback stops even when background playback is enabled.
		/// </summary>
		public void GuideContentClosed(bool force = false)
		{
			if (force || !Settings.GetBoolValue("GuideBackgroundPlaybackKey", false))
			{
				SetPlaybackButtonState(AudioPlayer.StateStopped);
			}
		}

		public void GuideContentShown()
		{
			// Removing before adding keeps a single subscription when Shown runs twice, e.g. once
			// from Init and again from the host.
			Settings.IsAudioHeadsetConnectedChanged -= Settings_IsAudioHeadsetConnectedChanged;
			Settings.IsAudioHeadsetConnectedChanged += Settings_IsAudioHeadsetConnectedChanged;

			PlaybackPosition.ValueChanged -= OnPlaybackPositionValueChanged;
			PlaybackPosition.ValueChanged += OnPlaybackPositionValueChanged;

			updateLastPosition = guideContent.Progress > 0 && guideContent.Progress < 1;

			// Auto-start plays only when earphones are not required or are connected; otherwise
			// the view starts paused.
			SetPlaybackButtonState((ViewModel.AutoStart && (!ViewModel.RequireEarphones || (ViewModel.RequireEarphones && Settings.IsAudioHeadsetConnected))) ? AudioPlayer.StatePlaying : AudioPlayer.StatePaused);
		}

		public void GuideContentHidden()
		{
			Settings.IsAudioHeadsetConnectedChanged -= Settings_IsAudioHeadsetConnectedChanged;

			PlaybackPosition.ValueChanged -= OnPlaybackPositionValueChanged;

			// With background playback on, audio keeps playing after the view is hidden, even
			// though the headset and slider handlers are detached.
			if (!Settings.GetBoolValue("GuideBackgroundPlaybackKey", false))
			{
				// Pause playback
				SetPlaybackButtonState(AudioPlayer.StatePaused);
			}
		}

		/// <summary>
		/// In landscape the image fills the given size, the text is hidden and the player gets half
		/// the width. In portrait the image and text each take half the height.
		/// </summary>
		internal void UpdateLayout(double width, double height)
		{
			if (ViewModel == null)
				return;

			if (!isPortrait)
			{
				InfoContent.Orientation = StackOrientation.Horizontal;
				ImageContent.HeightRequest = height;
				ImageContent.WidthRequest = width;
				TextContent.IsVisible = false;
				PlayerContent.WidthRequest = width / 2;
				Grid.SetRowSpan(BlockContentView, 2);
			}
			else
			{
				InfoContent.Orientation = StackOrientation.Vertical;
				ImageContent.HeightRequest = height / 2;
				ImageContent.WidthRequest = width;
				TextContent.HeightRequest = height / 2;
				TextContent.WidthRequest = width;
				TextContent.IsVisible = true;
				PlayerContent.WidthRequest = width;
				Grid.SetRowSpan(BlockContentView, 2);
			}
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);

			// Orientation is recomputed on every allocation, e.g. 400x800 gives portrait, but the
			// layout is only updated when the size changes.
			isPortrait = (height > width);
			if (width != this.width || height != this.height)
			{
				this.width = width;
				this.height = height;
				UpdateLayout(width, height);
			}
		}
	}
}
