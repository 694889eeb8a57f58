/*
 * Holds the state that an audio player view binds to: the player, its playback button command, and
 * display settings such as colors, cover image and the autostart, loop and earphone flags.
 * UpdatePlaybackButton tints the button image so it contrasts with the indicator color, then sets
 * the icon and text together.
 */
using System.Windows.Input;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using LannoLix.Portable.Helpers;
using LannoLix.Util.Helpers;
using Xamarin.Forms;

namespace LannoLix.Portable.ViewModels
{
    public class AudioViewModel : BaseViewModel
    {
        public AudioViewModel(AudioPlayer audioPlayer, ICommand playbackButtonCommand)
        {
            AudioPlayer = audioPlayer;
            PlaybackButtonCommand = playbackButtonCommand;
        }

        public AudioPlayer AudioPlayer { get; private set; }

        public bool IsStopped { get; internal set; }
        public bool IsBuffering { get; private set; }
        public bool AutoStart { get; internal set; }
        public bool LoopPlayback { get; internal set; }
        public bool RequireEarphones { get; internal set; }
        public ICommand PlaybackButtonCommand { get; private set; }
        public decimal PlaybackPosition { get; internal set; }
        public ImageSource CoverImage { get; internal set; }
        public Color PlayerBackgroundColor { get; internal set; }
        public Color IndicatorColor { get; internal set; }

        public bool ShowPlaybackButtonText { get; internal set; }
        /// <summary>
        /// Text adds 72 to the icon width. For example, if IconSize were 40, the button would be at
        /// least 112 wide with text and 40 without.
        /// </summary>
        public int PlaybackButtonMinWidth => ShowPlaybackButtonText ? IconSize + 72 : IconSize;

        string playbackButtonText;
        public string PlaybackButtonText
        {
            get => playbackButtonText;
            set => SetProperty(ref playbackButtonText, value);
        }

        public void UpdatePlaybackButton(FFImageLoading.Forms.CachedImage Image, string text, ImageSource icon)
        {
            Color foregroundColor = ColorHelper.GetThemeBasedForegroundColor(IndicatorColor);

            // A black foreground gets no tint, and in that case any existing Transformations list
            // is kept as it was.
            if (!foregroundColor.Equals(Color.Black))
            {
                // Clearing the source first means the assignment below always changes it, even
                // when the same icon is passed again.
                Image.Source = null;
                Image.Transformations = new System.Collections.Generic.List<ITransformation>()
                    {
                        new TintTransformation()
                        {
                            HexColor = ColorHelper.GetHexColorString(foregroundColor, true),
                            EnableSolidColor = true
                        },
                    };
            }
            Image.Source = icon;
            PlaybackButtonText = text;
        }
    }
}
