/*
 * Repeating timer built on Device.StartTimer that can be stopped and restarted. Device.StartTimer
 * has no cancel handle, so each run gets its own TimerHolder. Stopping flags that holder, and its
 * next tick skips the callback and ends the timer. Start always discards the current holder before
 * creating a new one. Changing Interval or CallBack while running restarts the timer with the new
 * values.
 */
using System;
using Xamarin.Forms;

namespace LannoLix.Portable
{
    public class IntervalTimer
    {
        private double _interval;
        private Action _callBack;

        public double Interval
        {
            get { return _interval; }
            set
            {
                _interval = value;
                if (Enabled)
                    Start();
            }
        }

        public Action CallBack
        {
            get { return _callBack; }
            set
            {
                _callBack = value;
                if (Enabled)
                    Start();
            }
        }

        private TimerHolder timer = null;

        public IntervalTimer(double interval, Action callBack)
        {
            // No timer exists yet, so these setters do not start it; a caller must call Start.
            Interval = interval;
            CallBack = callBack;
        }

        public bool Enabled
        {
            get { return timer != null; }
        }

        public void Start()
        {
            // The old holder is flagged off first, so at most one holder is enabled at a time.
            Stop();
            timer = new TimerHolder(Interval, CallBack);
        }

        public void Stop()
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
        }

        private class TimerHolder
        {
            public bool Enabled { get; set; }

            public TimerHolder(double interval, Action callBack)
            {
                Enabled = true;
                // The interval is in milliseconds. For example, 1000 gives a callback every
                // second, with the first one after one full interval.
                Device.StartTimer(TimeSpan.FromMilliseconds(interval), () =>
                {
                    if (Enabled)
                        callBack();
                    // Returning false tells Device.StartTimer to stop repeating.
                    return Enabled;
                });
            }

            public void Stop()
            {
                Enabled = false;
            }
        }
    }
}
