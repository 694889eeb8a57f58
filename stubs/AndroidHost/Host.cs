// The Android part of the launcher: starts the app's process as Android does (MainApplication, then
// MainActivity's lifecycle unless started in the background), runs the main thread (the Forms queue
// and the Android looper) and passes a person's actions to the app.
using System;
using System.Diagnostics;
using Android.App;
using Android.Content;
using Android.OS;
using LannoLix.Droid;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public sealed class Host
    {
        Host()
        {
        }

        /// <summary>The process started last.</summary>
        public static Host Current { get; private set; }

        public MainApplication Application { get; private set; }

        /// <summary>The activity on screen, or null (started in the background, or closed).</summary>
        public MainActivity Activity { get; private set; }

        public bool IsPaused { get; private set; }

        /// <summary>What the phone itself was asked to show (settings pages, choosers), for the screen.</summary>
        public string LastSystemScreen { get; private set; }

        /// <summary>
        /// Starts the process: MainApplication.OnCreate, then (unless background) MainActivity's
        /// OnCreate(null), OnStart, OnResume; the caller lets it settle.
        /// </summary>
        public static Host Start(bool background)
        {
            if (Current != null)
                Context.ActivityStartRequested -= Current.OnActivityStartRequested;
            var host = Current = new Host();
            Context.ActivityStartRequested += host.OnActivityStartRequested;
            // The app's own files folder (LocalApplicationData on Android) is in the phone's data folder.
            var files = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(StandIn.DeviceState.DataFolder, "files")).FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", files);
            MainLoop.Invoke(() =>
            {
                host.Application = new MainApplication();
                host.Application.OnCreate();
                if (!background)
                {
                    host.StartActivity();
                }
            });
            return host;
        }

        void StartActivity()
        {
            Activity = new MainActivity();
            Activity.PerformCreate(null);
            Activity.PerformStart();
            Activity.PerformResume();
            Activity.OnWindowFocusChanged(true);
            IsPaused = false;
        }

        void OnActivityStartRequested(object sender, Intent intent)
        {
            if (intent.Component != null && typeof(Android.App.Activity).IsAssignableFrom(intent.Component))
            {
                if (Activity == null)
                    StartActivity();
                else
                    ResumeActivity();
                return;
            }
            LastSystemScreen = intent.Action;
        }

        /// <summary>The app leaves the screen (home button): OnPause, OnStop.</summary>
        public void Pause() => Do(() =>
        {
            if (Activity == null || IsPaused)
                return;
            Activity.OnWindowFocusChanged(false);
            Activity.PerformPause();
            Activity.PerformStop();
            IsPaused = true;
        });

        /// <summary>The app comes back on screen: OnStart, OnResume.</summary>
        public void Resume() => Do(ResumeActivity);

        void ResumeActivity()
        {
            if (Activity == null || !IsPaused)
                return;
            LastSystemScreen = null;
            Activity.PerformStart();
            Activity.PerformResume();
            Activity.OnWindowFocusChanged(true);
            IsPaused = false;
        }

        /// <summary>The back button; an activity that finishes is paused, stopped and destroyed.</summary>
        public void Back() => Do(() =>
        {
            if (LastSystemScreen != null)
            {
                LastSystemScreen = null;
                return;
            }
            if (Activity == null)
                return;
            Activity.OnBackPressed();
            if (Activity.IsFinishing)
            {
                Activity.OnWindowFocusChanged(false);
                Activity.PerformPause();
                Activity.PerformStop();
                Activity.PerformDestroy();
                Activity = null;
            }
        });

        /// <summary>Runs the action on the main thread, then lets the app settle.</summary>
        public void Do(Action action)
        {
            MainLoop.Invoke(action);
            shownMainPage = null;
            Settle();
        }

        /// <summary>Runs the main thread for the given time.</summary>
        public void Wait(int milliseconds)
        {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < milliseconds)
            {
                if (RunPending() == 0)
                    System.Threading.Thread.Sleep(5);
            }
            Settle();
        }

        /// <summary>Runs the main thread until nothing has run for 500 ms (at most 8 s).</summary>
        public void Settle()
        {
            var clock = Stopwatch.StartNew();
            var lastWork = 0L;
            while (clock.ElapsedMilliseconds - lastWork < 500 && clock.ElapsedMilliseconds < 8000)
            {
                if (RunPending() > 0)
                    lastWork = clock.ElapsedMilliseconds;
                else
                    System.Threading.Thread.Sleep(5);
            }
        }

        Xamarin.Forms.Page shownMainPage;

        /// <summary>Runs what is due on the main thread; the pages shown then appear and get their renderers.</summary>
        int RunPending()
        {
            var count = MainLoop.RunPending() + MainLoop.Invoke(() => Looper.DispatchDue());
            var page = Xamarin.Forms.Application.Current?.MainPage;
            if (page != null && Activity != null && !IsPaused && (count > 0 || page != shownMainPage))
            {
                shownMainPage = page;
                MainLoop.Invoke(() =>
                {
                    RendererHost.Show(page, Activity);
                    foreach (var popup in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack)
                        RendererHost.AttachRenderers(popup, Activity);
                });
            }
            return count;
        }
    }
}
