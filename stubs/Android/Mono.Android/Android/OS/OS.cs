// Stand-in for Android.OS: the build version, the main looper with its handlers and messages,
// and the power manager. The host (launcher, tests) runs the main looper with Looper.DispatchDue.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Kitkat = 19,
        NMr1 = 25,
        O = 26
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in phone runs Android 7.1 (below O, so the app starts its geofence service).</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.NMr1;
        }
    }

    public interface IBinder
    {
    }

    public class Message
    {
        public int What { get; set; }

        internal Handler Target;

        internal Action Callback;

        internal DateTime When;
    }

    /// <summary>The main thread's message queue.</summary>
    public sealed class Looper
    {
        static readonly List<Message> queue = new List<Message>();

        public static Looper MainLooper { get; } = new Looper();

        /// <summary>Host: told how long until a message just queued is due, so the host's main-thread loop can dispatch it then.</summary>
        public static Action<TimeSpan> Wakeup { get; set; }

        internal static void Enqueue(Message message)
        {
            lock (queue)
            {
                var i = queue.FindLastIndex(m => m.When <= message.When);
                queue.Insert(i + 1, message);
            }
            var delay = message.When - DateTime.UtcNow;
            Wakeup?.Invoke(delay < TimeSpan.Zero ? TimeSpan.Zero : delay);
        }

        internal static void Remove(Predicate<Message> match)
        {
            lock (queue)
            {
                queue.RemoveAll(match);
            }
        }

        /// <summary>Host: runs on the calling (main) thread every message whose time has come; returns how many ran.</summary>
        public static int DispatchDue()
        {
            var count = 0;
            while (true)
            {
                Message next;
                lock (queue)
                {
                    if (queue.Count == 0 || queue[0].When > DateTime.UtcNow)
                        return count;
                    next = queue[0];
                    queue.RemoveAt(0);
                }
                count++;
                try
                {
                    if (next.Callback != null)
                        next.Callback();
                    else
                        next.Target.DispatchMessage(next);
                }
                catch (Exception e)
                {
                    if (!Runtime.AndroidEnvironment.RaiseThrowable(e))
                        throw;
                }
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        public Handler()
        {
        }

        public Handler(Looper looper)
        {
        }

        public virtual void HandleMessage(Message msg)
        {
        }

        internal void DispatchMessage(Message msg) => HandleMessage(msg);

        public bool SendEmptyMessageDelayed(int what, long delayMillis)
        {
            Looper.Enqueue(new Message { What = what, Target = this, When = DateTime.UtcNow.AddMilliseconds(delayMillis) });
            return true;
        }

        public void RemoveMessages(int what) => Looper.Remove(m => m.Target == this && m.Callback == null && m.What == what);

        public bool Post(Action action) => PostDelayed(action, 0);

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.Enqueue(new Message { Target = this, Callback = action, When = DateTime.UtcNow.AddMilliseconds(delayMillis) });
            return true;
        }

        public void RemoveCallbacks(Action action) => Looper.Remove(m => m.Target == this && m.Callback == action);
    }

    public class PowerManager : Java.Lang.Object
    {
        public bool IsPowerSaveMode => StandIn.DeviceState.IsPowerSaveModeOn;
    }
}
