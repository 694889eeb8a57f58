// Stand-in for Rox.VideoView: a video player view. No video is decoded on the headless host; the
// view keeps its source and options and moves between the playback states as it is started,
// paused and stopped.
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace Rox
{
    /// <summary>
    /// Start sets Playing, or Error when Source is empty or whitespace; Pause changes only Playing
    /// or Buffering to Paused, and no code here sets Buffering; Stop turns any state except Null
    /// into Finished, Error included. Each property change, VideoState too, passes the property's
    /// name to PropertyChangedCommand, which runs only if CanExecute allows it.
    /// </summary>
    public enum VideoStateType
    {
        VideoStateIsNull,
        VideoStateIsPlaying,
        VideoStateIsPaused,
        VideoStateIsFinished,
        VideoStateIsBuffering,
        VideoStateIsError
    }

    public class VideoView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(VideoView));
        public static readonly BindableProperty LoopPlayProperty = BindableProperty.Create(nameof(LoopPlay), typeof(bool), typeof(VideoView), false);
        public static readonly BindableProperty MutedProperty = BindableProperty.Create(nameof(Muted), typeof(bool), typeof(VideoView), false);
        public static readonly BindableProperty VolumeProperty = BindableProperty.Create(nameof(Volume), typeof(double), typeof(VideoView), 1.0);
        public static readonly BindableProperty ShowControllerProperty = BindableProperty.Create(nameof(ShowController), typeof(bool), typeof(VideoView), false);
        public static readonly BindableProperty PropertyChangedCommandProperty = BindableProperty.Create(nameof(PropertyChangedCommand), typeof(ICommand), typeof(VideoView));
        public static readonly BindableProperty VideoStateProperty = BindableProperty.Create(nameof(VideoState), typeof(VideoStateType), typeof(VideoView), VideoStateType.VideoStateIsNull);

        /// <summary>
        /// The video's URL.
        /// </summary>
        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool LoopPlay
        {
            get { return (bool)GetValue(LoopPlayProperty); }
            set { SetValue(LoopPlayProperty, value); }
        }

        public bool Muted
        {
            get { return (bool)GetValue(MutedProperty); }
            set { SetValue(MutedProperty, value); }
        }

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { SetValue(VolumeProperty, value); }
        }

        public bool ShowController
        {
            get { return (bool)GetValue(ShowControllerProperty); }
            set { SetValue(ShowControllerProperty, value); }
        }

        /// <summary>
        /// Run with the property's name whenever a property of the view changes.
        /// </summary>
        public ICommand PropertyChangedCommand
        {
            get { return (ICommand)GetValue(PropertyChangedCommandProperty); }
            set { SetValue(PropertyChangedCommandProperty, value); }
        }

        public VideoStateType VideoState
        {
            get { return (VideoStateType)GetValue(VideoStateProperty); }
            private set { SetValue(VideoStateProperty, value); }
        }

        /// <summary>
        /// Plays the source; without a source the player reports an error.
        /// </summary>
        public void Start()
        {
            VideoState = string.IsNullOrWhiteSpace(Source) ? VideoStateType.VideoStateIsError : VideoStateType.VideoStateIsPlaying;
        }

        public void Pause()
        {
            if (VideoState == VideoStateType.VideoStateIsPlaying || VideoState == VideoStateType.VideoStateIsBuffering)
                VideoState = VideoStateType.VideoStateIsPaused;
        }

        public void Stop()
        {
            if (VideoState != VideoStateType.VideoStateIsNull)
                VideoState = VideoStateType.VideoStateIsFinished;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            var command = PropertyChangedCommand;
            if (command != null && command.CanExecute(propertyName))
                command.Execute(propertyName);
        }
    }
}
