// Stand-in for Android.Media: the audio manager (a wired headset from StandIn.DeviceState is an
// output device) and a media player that plays a silent one-minute track for any source.
using System;
using Android.Content;

namespace Android.Media
{
    /// <summary>
    /// Nothing is played: any source gives a fixed one-minute track whose position follows the wall
    /// clock.
    /// </summary>
    public enum AudioDeviceType
    {
        BuiltinSpeaker = 2,
        WiredHeadset = 3,
        BluetoothA2dp = 8
    }

    public enum GetDevicesTargets
    {
        Inputs = 1,
        Outputs = 2,
        All = 3
    }

    public class AudioDeviceInfo : Java.Lang.Object
    {
        internal AudioDeviceInfo(AudioDeviceType type)
        {
            Type = type;
        }

        public AudioDeviceType Type { get; }
    }

    public class AudioManager : Java.Lang.Object
    {
        public const string ActionHeadsetPlug = "android.intent.action.HEADSET_PLUG";

        public AudioDeviceInfo[] GetDevices(GetDevicesTargets flags)
        {
            if (!flags.HasFlag(GetDevicesTargets.Outputs))
                return new AudioDeviceInfo[0];
            return StandIn.DeviceState.IsHeadsetPlugged
                ? new[] { new AudioDeviceInfo(AudioDeviceType.BuiltinSpeaker), new AudioDeviceInfo(AudioDeviceType.WiredHeadset) }
                : new[] { new AudioDeviceInfo(AudioDeviceType.BuiltinSpeaker) };
        }
    }

    public class MediaPlayer : Java.Lang.Object
    {
        const int TrackMs = 60000;
        readonly OS.Handler handler = new OS.Handler(OS.Looper.MainLooper);
        string source;
        bool prepared;
        int positionMs;
        DateTime? startedAt;

        public event EventHandler Prepared;

        public bool IsPlaying => startedAt != null && Position() < TrackMs;

        public int Duration => prepared ? TrackMs : 0;

        public int CurrentPosition => Position();

        int Position() => Math.Min(TrackMs, positionMs + (startedAt == null ? 0 : (int)(DateTime.UtcNow - startedAt.Value).TotalMilliseconds));

        public void SetDataSource(Context context, Net.Uri uri)
        {
            // Resetting first accepts any state, where Android throws IllegalStateException unless
            // the player is idle.
            Reset();
            source = uri.ToString();
        }

        public void PrepareAsync()
        {
            if (source == null)
                throw new InvalidOperationException("prepareAsync called in state Idle");
            handler.Post(() =>
            {
                prepared = true;
                Prepared?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Start()
        {
            if (!prepared)
                throw new InvalidOperationException("start called in state Idle");
            if (startedAt == null)
                startedAt = DateTime.UtcNow;
        }

        public void Pause()
        {
            positionMs = Position();
            startedAt = null;
        }

        public void Stop()
        {
            Pause();
            prepared = false;
        }

        public void SeekTo(int msec)
        {
            positionMs = Math.Max(0, Math.Min(TrackMs, msec));
            if (startedAt != null)
                startedAt = DateTime.UtcNow;
        }

        public void Reset()
        {
            Stop();
            source = null;
            positionMs = 0;
        }

        /// <summary>
        /// The player stays usable afterwards, unlike Android's, whose released player cannot be
        /// used again.
        /// </summary>
        public void Release() => Reset();
    }
}
