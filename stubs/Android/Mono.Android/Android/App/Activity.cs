// Stand-in for Android.App.Activity: one screen of the app, driven by the launcher. The host runs
// its lifecycle through the Perform* methods, as Android's ActivityThread does; the base methods tell
// the Application's lifecycle callbacks.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        public Window Window { get; } = new Window();

        public Application Application => Application.Context as Application;

        /// <summary>The theme set by SetTheme (a Resource.Style id), 0 if none.</summary>
        public int ThemeResId { get; private set; }

        public bool IsFinishing { get; private set; }

        public virtual void SetTheme(int resid)
        {
            ThemeResId = resid;
        }

        public void Finish()
        {
            IsFinishing = true;
        }

        /// <summary>The request code of the last StartActivityForResult, for the host to answer.</summary>
        public int? PendingRequestCode { get; private set; }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            PendingRequestCode = requestCode;
            StartActivity(intent);
        }

        protected virtual void OnCreate(Bundle savedInstanceState) => Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

        protected virtual void OnStart() => Application.Dispatch(c => c.OnActivityStarted(this));

        protected virtual void OnResume() => Application.Dispatch(c => c.OnActivityResumed(this));

        protected virtual void OnPause() => Application.Dispatch(c => c.OnActivityPaused(this));

        protected virtual void OnStop() => Application.Dispatch(c => c.OnActivityStopped(this));

        protected virtual void OnDestroy() => Application.Dispatch(c => c.OnActivityDestroyed(this));

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformStart() => OnStart();

        public void PerformResume() => OnResume();

        public void PerformPause() => OnPause();

        public void PerformStop() => OnStop();

        public void PerformDestroy() => OnDestroy();

        public void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            PendingRequestCode = null;
            OnActivityResult(requestCode, resultCode, data);
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }
}
