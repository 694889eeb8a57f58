// Stand-in for Android.App.Application, Service and IntentService, and the manifest attributes
// ([Application], [Activity], [Service]) the app's classes carry.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        static readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

        /// <summary>The application context of the process (the Application the host created).</summary>
        public static Context Context { get; private set; }

        public Application()
        {
            Context = this;
            lock (callbacks)
            {
                callbacks.Clear();
            }
        }

        protected Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : this()
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public virtual void OnTrimMemory(TrimMemory level)
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (callbacks)
            {
                callbacks.Add(callback);
            }
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (callbacks)
            {
                callbacks.Remove(callback);
            }
        }

        internal static void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            IActivityLifecycleCallbacks[] all;
            lock (callbacks)
            {
                all = callbacks.ToArray();
            }
            foreach (var c in all)
                call(c);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }
    }

    public abstract class IntentService : Service
    {
        protected IntentService(string name)
        {
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // Runs the work on the caller's thread before returning, and the service is never
            // stopped afterwards; Android's IntentService queues the intent to a worker thread and
            // stops itself when its queue is empty.
            OnHandleIntent(intent);
            return StartCommandResult.NotSticky;
        }

        public override IBinder OnBind(Intent intent) => null;

        protected abstract void OnHandleIntent(Intent intent);
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }
}
