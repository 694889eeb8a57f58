/*
 * A Xamarin.Forms grid acts as a large play/pause overlay that fades out while playing and fades
 * back in when paused. Init stores a page command and wires both tap commands to one callback. A
 * tap toggles playback and sends "TapActionMediaPlay" or "TapActionMediaPause" to the page
 * command. A change to the IsPlaying property only updates visibility and input transparency. A
 * shared isAnimating flag drops any fade requested while another fade is running.
 */
using System;
using System.Windows.Input;
using FFImageLoading.Forms;
using LannoLix.Util.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LannoLix.Portable.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BigPlaybackButton : Grid
    {
        /// <summary>
        /// This constructor leaves the tap commands and page command null, so taps do nothing until
        /// Init is called.
        /// </summary>
        public BigPlaybackButton()
        {
            InitializeComponent();
        }

        public BigPlaybackButton(ICommand pageCallback)
        {
            InitializeComponent();

            Init(pageCallback);

        }

        private bool isAnimating;

        /// <summary>
        /// The default of false means the button starts visible and accepts taps.
        /// </summary>
        private static readonly BindableProperty PlaybackStateProperty =
            BindableProperty.Create("IsPlaying", typeof(bool), typeof(BigPlaybackButton), false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: IsPlayingPropertyChanged);

        /// <summary>
        /// Runs only when the stored value actually changes, and every change updates the button
        /// to reflect the new state without sending the page a play or pause action.
        /// </summary>
        private static void IsPlayingPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // While playing, the grid is input-transparent so taps reach the views beneath it;
            // pausing makes it tappable again.
            if (bindable is BigPlaybackButton self && newValue is bool value)
            {
                if (value)
                {
                    self.InputTransparent = true;
                    self.HideViews();
                }
                else
                {
                    self.InputTransparent = false;
                    self.AnimateViews();
                }
            }
        }

        public bool IsPlaying
        {
            get => (bool)GetValue(PlaybackStateProperty);
            set => SetValue(PlaybackStateProperty, value);
        }

        private static readonly BindableProperty PlaybackButtonImageProperty =
            BindableProperty.Create("PlaybackButtonImageSource", typeof(string), typeof(BigPlaybackButton), "", defaultBindingMode: BindingMode.TwoWay, propertyChanged: PlaybackButtonImageSourcePropertyChanged);

        private static void PlaybackButtonImageSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // A null value fails the string test, so the previous icon stays in place.
            if (bindable is BigPlaybackButton self && newValue is string value) 
                self.FabPlaybackButtonIcon.Source = value;
        }

        public string PlaybackButtonImageSource
        {
            get => (string)GetValue(PlaybackButtonImageProperty);
            set => SetValue(PlaybackButtonImageProperty, value);
        }
        public ICommand TapCommandView { get; private set; } = null;
        public ICommand TapCommandButton { get; private set; } = null;

        public void Init(ICommand pageCallback)
        {
            PageCallBackDelegate = pageCallback;

            // Both commands share one callback, and the command parameter decides the action.
            TapCommandView = new Command(TapCommandCallback);
            TapCommandButton = new Command(TapCommandCallback);

            // This replaces any icon already set through PlaybackButtonImageSource; a later
            // property change replaces it again.
            FabPlaybackButtonIcon.Source = EmbeddedResources.GetEmbeddedImage(EmbeddedResources.SHARED_ICON_PLAY);

            FabPlaybackButton.BackgroundColor = Color.White.MultiplyAlpha(0.9);


        }

        /// <summary>
        /// This is async void, so callers do not wait for it, and a request made during another
        /// fade is dropped rather than queued.
        /// </summary>
        public async void AnimateViews()
        {
            if (!isAnimating)
            {
                isAnimating = true;
                await
                    AnimationHelper.AnimateView(this, AnimationType.FadeIn);
                isAnimating = false;
            }
        }

        public async void HideViews()
        {
            if (!isAnimating)
            {
                isAnimating = true;
                await
                    AnimationHelper.AnimateView(this, AnimationType.FadeOut);
                isAnimating = false;
            }
        }

        #region Events

        /// <summary>
        /// IsPlaying is only read here, never changed. Example: with IsPlaying false, a tap fades
        /// the grid out, makes it input-transparent and sends "TapActionMediaPlay".
        /// </summary>
        public void TogglePlayback()
        {
            if (IsPlaying)
            {
                InputTransparent = false;
                AnimateViews();
                PageCallBackDelegate?.Execute("TapActionMediaPause");
            }
            else
            {
                InputTransparent = true;
                HideViews();
                PageCallBackDelegate?.Execute("TapActionMediaPlay");
            }
        }

        private void TapCommandCallback(object action)
        {
            // Unrecognised parameters do nothing, and a null parameter throws at ToString.
            switch (action.ToString())
            {
                case "TapCommandView":
                case "TapCommandButton":
                    TogglePlayback();
                    break;
            }
        }
        #endregion

        public ICommand PageCallBackDelegate { get; private set; }

    }

}
