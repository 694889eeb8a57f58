/*
 * Renders the AudioPlayer element by driving an Android MediaPlayer. The player is prepared
 * asynchronously from the element's Url. When preparation finishes, the element's PlaybackState is
 * applied. Changes to Url, PlaybackState and SeekTo are passed on to the player. A one-second
 * timer writes playback position back to the element as Progress, a fraction from 0 to 1. Dispose
 * stops the timer and releases the player.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using LannoLix.Portable.Droid.Renderer;
using LannoLix.Portable.Helpers;
using Rox;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Timer = System.Timers.Timer;

[assembly: ExportRenderer(typeof(AudioPlayer), typeof(AudioPlayerRenderer))]
namespace LannoLix.Portable.Droid.Renderer
{
    public class AudioPlayerRenderer : FrameRenderer
    {
        MediaPlayer player;
        AudioPlayer Player => (AudioPlayer)Element;
        private Timer timer;
        public AudioPlayerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            // Each non-null element gets a fresh player and timer. Playback state is applied only
            // from the Prepared handler, after PrepareAsync finishes.
            if (Element == null)
                return;
            player = new MediaPlayer();

            timer = new Timer(1000);
            timer.Elapsed += timer_Elapsed;
            
            player.Prepared += (s, args) =>
            {
                setPlayerState();
            };
            // With a blank Url the player stays idle until a Url property change calls InitPlayer.
            if (string.IsNullOrWhiteSpace(Player.Url))
                return;
            InitPlayer();
        }

        private void setPlayerState()
        {
            if (player != null && Player != null)
            {
                try
                {
                    // Play starts the progress timer, and Pause and Stop halt it. Stop pauses
                    // rather than stopping, so the player stays prepared, then rewinds to 0 and
                    // resets Progress. Exceptions from the player are swallowed.
                    switch (Player.PlaybackState)
                    {
                        case PlaybackState.Play:
                            if (!player.IsPlaying)
                            {
                                player.Start();

                            }
                            timer.Start();
                            break;
                        case PlaybackState.Pause:
                            if (player.IsPlaying)
                            {
                                player.Pause();

                            }
                            timer.Stop();
                            break;
                        case PlaybackState.Stop:
                            if (player.IsPlaying)
                            {
                                player.Pause();
                            }
                            timer.Stop();
                            Player.Progress = 0.0m;
                            player.SeekTo(0);
                            break;
                        
                    }
                }
                catch
                {
                    
                }
            }
        }
        void InitPlayer()
        {
            // Reset returns the player to idle, which SetDataSource needs before a new Url is
            // loaded.
            if (player != null)
                player.Reset();
            player.SetDataSource(global::Android.App.Application.Context, Android.Net.Uri.Parse(Player.Url));
            player.PrepareAsync();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == AudioPlayer.UrlProperty.PropertyName)
            {
                InitPlayer();
            }
            else if (e.PropertyName == AudioPlayer.PlaybackStateProperty.PropertyName)
            {
                if (player == null)
                    return;
               setPlayerState();
            }
            else if (e.PropertyName == AudioPlayer.SeekToProperty.PropertyName)
            {
                if (player == null)
                    return;
                // SeekTo is a fraction of the length in milliseconds: a Duration of 200000 with
                // SeekTo 0.25 seeks to 50000.
                player.SeekTo((int)(player.Duration * Player.SeekTo));
            }
        }

        /// <summary>
        /// System.Timers.Timer fires on a worker thread, so Progress is set through the main
        /// thread.
        /// </summary>
        void  timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (player == null)
                return;
            int total = player.CurrentPosition;
            int totalpos = player.Duration;
            // Skips ticks before the length is known, which also prevents a decimal division by
            // zero. A position of 30000 in 120000 gives 0.25.
            if (totalpos <= 0)
                return;
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Player != null)
                    Player.Progress = (decimal)total / (decimal)totalpos;
            });
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            timer?.Stop();
            // Stops playback if needed, then releases the native player and clears the field so
            // later handlers return early.
            if (player != null)
            {
                if (player.IsPlaying)
                    player.Stop();
                player.Release();
                player.Dispose();
                player = null;
            }
        }
    }
}
