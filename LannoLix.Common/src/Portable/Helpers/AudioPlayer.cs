using Xamarin.Forms;

namespace LannoLix.Portable.Helpers
{
    /// <summary>
    /// What the audio player is asked to do with its Url.
    /// </summary>
    public enum PlaybackState
    {
        Play,
        Pause,
        Stop
    }

    /// <summary>
    /// An invisible audio player control; the platform renderer plays Url as PlaybackState says,
    /// seeks to SeekTo (fraction of the duration) and writes the playback Progress (fraction) back.
    /// </summary>
    public class AudioPlayer : Frame
    {
        public const PlaybackState StatePlaying = PlaybackState.Play;
        public const PlaybackState StatePaused = PlaybackState.Pause;
        public const PlaybackState StateStopped = PlaybackState.Stop;

        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(nameof(Url), typeof(string), typeof(AudioPlayer), null);

        public static readonly BindableProperty PlaybackStateProperty =
            BindableProperty.Create(nameof(PlaybackState), typeof(PlaybackState), typeof(AudioPlayer), StateStopped);

        public static readonly BindableProperty ProgressProperty =
            BindableProperty.Create(nameof(Progress), typeof(decimal), typeof(AudioPlayer), 0m, BindingMode.TwoWay);

        public static readonly BindableProperty SeekToProperty =
            BindableProperty.Create(nameof(SeekTo), typeof(decimal), typeof(AudioPlayer), 0m);

        public string Url
        {
            get { return (string)GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        public PlaybackState PlaybackState
        {
            get { return (PlaybackState)GetValue(PlaybackStateProperty); }
            set { SetValue(PlaybackStateProperty, value); }
        }

        public decimal Progress
        {
            get { return (decimal)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        public decimal SeekTo
        {
            get { return (decimal)GetValue(SeekToProperty); }
            set { SetValue(SeekToProperty, value); }
        }
    }
}
