using System.Windows.Input;
using LannoLix.Portable;
using Rox;
using Xamarin.Forms;

namespace LannoLix.Common.ViewModels
{
    /// <summary>
    /// View model of the guide's video view: the video source and playback options, the big play
    /// overlay and a status text that follows the player's state.
    /// </summary>
    public class VideoViewModel : BaseViewModel
    {
        readonly VideoView videoView;

        public VideoViewModel(VideoView videoView)
        {
            this.videoView = videoView;
            PlayCommand = new Command(Play);
            PropertyChangedCommand = new Command(UpdateStatus);
        }

        public bool AutoStart { get; set; }
        public bool LoopPlay { get; set; }
        public bool RequireEarphones { get; set; }
        public bool Muted { get; set; }
        public double Volume { get; set; } = 1.0;

        /// <summary>
        /// The video url; the player's source follows it.
        /// </summary>
        public string EntrySource
        {
            get { return VideoSource; }
            set { VideoSource = value; }
        }

        public string VideoSource { get; private set; }

        /// <summary>
        /// False while the view is hidden or closed.
        /// </summary>
        public bool IsVisible { get; set; }

        bool showController;
        public bool ShowController
        {
            get { return showController; }
            set { SetProperty(ref showController, value); }
        }

        bool playVisible = true;
        /// <summary>
        /// Shows the big play overlay.
        /// </summary>
        public bool PlayVisible
        {
            get { return playVisible; }
            set { SetProperty(ref playVisible, value); }
        }

        public string Status_Playing { get; set; }
        public string Status_Paused { get; set; }
        public string Status_Stopped { get; set; }
        public string Status_Buffering { get; set; }
        public string Status_Error { get; set; }

        string status;
        /// <summary>
        /// The Status_ text of the player's current state.
        /// </summary>
        public string Status
        {
            get { return status; }
            private set { SetProperty(ref status, value); }
        }

        public ICommand PlayCommand { get; }
        public ICommand PropertyChangedCommand { get; }

        /// <summary>
        /// Hides the play overlay and starts the video.
        /// </summary>
        void Play()
        {
            PlayVisible = false;
            ShowController = true;
            videoView?.Start();
        }

        void UpdateStatus()
        {
            switch (videoView?.VideoState)
            {
                case VideoStateType.VideoStateIsPlaying: Status = Status_Playing; break;
                case VideoStateType.VideoStateIsPaused: Status = Status_Paused; break;
                case VideoStateType.VideoStateIsFinished: Status = Status_Stopped; break;
                case VideoStateType.VideoStateIsBuffering: Status = Status_Buffering; break;
                case VideoStateType.VideoStateIsError: Status = Status_Error; break;
            }
        }
    }
}
