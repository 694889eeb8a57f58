// Stand-in for Android.App's notification tray (NotificationManager, Notification, channels),
// PendingIntent and AlarmManager. The host lists the tray with NotificationManager.ActiveNotifications
// and taps an entry with NotificationManager.Tap; alarms go off on the main looper.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public NotificationVisibility LockscreenVisibility { get; set; }

        public bool Vibration { get; private set; }

        public bool Lights { get; private set; }

        public void EnableVibration(bool vibration) => Vibration = vibration;

        public void EnableLights(bool lights) => Lights = lights;
    }

    public class Notification : Java.Lang.Object
    {
        public const string CategoryRecommendation = "recommendation";

        public string ChannelId { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        public string Category { get; set; }

        public int SmallIcon { get; set; }

        public bool AutoCancel { get; set; }

        public PendingIntent ContentIntent { get; set; }

        public IList<Action> Actions { get; } = new List<Action>();

        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent)
            {
                Icon = icon;
                Title = title;
                ActionIntent = intent;
            }

            public int Icon { get; }

            public string Title { get; }

            public PendingIntent ActionIntent { get; }
        }
    }

    /// <summary>A notification in the tray: its tag, id and content.</summary>
    public class StatusBarNotification
    {
        internal StatusBarNotification(string tag, int id, Notification notification)
        {
            Tag = tag;
            Id = id;
            Notification = notification;
        }

        public string Tag { get; }

        public int Id { get; }

        public Notification Notification { get; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        static readonly List<StatusBarNotification> tray = new List<StatusBarNotification>();
        static readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        public static NotificationManager FromContext(Context context) => (NotificationManager)context.GetSystemService(Context.NotificationService);

        /// <summary>Host: what the tray shows, oldest first.</summary>
        public static IReadOnlyList<StatusBarNotification> ActiveNotifications
        {
            get { lock (tray) return tray.ToList(); }
        }

        /// <summary>Host: the person taps the notification with this id (and tag, when given); false when the tray has none.</summary>
        public static bool Tap(int id, string tag = null)
        {
            StatusBarNotification entry;
            lock (tray)
            {
                entry = tray.FirstOrDefault(n => n.Id == id && (tag == null || n.Tag == tag));
                if (entry != null && entry.Notification.AutoCancel)
                    tray.Remove(entry);
            }
            if (entry == null)
                return false;
            entry.Notification.ContentIntent?.Send();
            return true;
        }

        public void Notify(int id, Notification notification) => Notify(null, id, notification);

        public void Notify(string tag, int id, Notification notification)
        {
            lock (tray)
            {
                tray.RemoveAll(n => n.Id == id && n.Tag == tag);
                tray.Add(new StatusBarNotification(tag, id, notification));
            }
        }

        public void Cancel(int id) => Cancel(null, id);

        public void Cancel(string tag, int id)
        {
            lock (tray)
            {
                tray.RemoveAll(n => n.Id == id && n.Tag == tag);
            }
        }

        public void CancelAll()
        {
            lock (tray)
            {
                tray.Clear();
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (channels)
            {
                return channels.TryGetValue(channelId, out var channel) ? channel : null;
            }
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
            {
                // A channel whose id already exists is replaced wholesale here; Android keeps an
                // existing channel's settings and updates only its name, description and, in some
                // cases, a lowered importance.
                channels[channel.Id] = channel;
            }
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000,
        CancelCurrent = 0x10000000,
        NoCreate = 0x20000000,
        OneShot = 0x40000000
    }

    /// <summary>An intent kept for later: equal requests (kind, request code, action, data, class) share one.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        enum Kind
        {
            Activity,
            Broadcast,
            Service
        }

        static readonly List<PendingIntent> live = new List<PendingIntent>();
        readonly Kind kind;
        readonly int requestCode;
        readonly Context context;
        bool cancelled;

        PendingIntent(Kind kind, Context context, int requestCode, Intent intent)
        {
            this.kind = kind;
            this.context = context;
            this.requestCode = requestCode;
            Intent = new Intent(intent);
        }

        public Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Activity, context, requestCode, intent, flags);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Broadcast, context, requestCode, intent, flags);

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => Get(Kind.Service, context, requestCode, intent, flags);

        static PendingIntent Get(Kind kind, Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (live)
            {
                var existing = live.FirstOrDefault(p => p.kind == kind && p.requestCode == requestCode && p.Intent.FilterEquals(intent));
                if (existing != null)
                {
                    if (flags.HasFlag(PendingIntentFlags.CancelCurrent))
                    {
                        existing.cancelled = true;
                        live.Remove(existing);
                    }
                    else
                    {
                        if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                            existing.Intent.ReplaceExtras(intent);
                        return existing;
                    }
                }
                if (flags.HasFlag(PendingIntentFlags.NoCreate))
                    return null;
                var created = new PendingIntent(kind, context, requestCode, intent);
                live.Add(created);
                return created;
            }
        }

        internal bool Matches(PendingIntent other) => other != null && kind == other.kind && requestCode == other.requestCode && Intent.FilterEquals(other.Intent);

        public void Send()
        {
            // A cancelled intent is silently dropped here, where Android's Send throws
            // PendingIntent.CanceledException. OneShot is also ignored, so an intent here can be
            // sent again and again.
            if (cancelled)
                return;
            var target = Application.Context ?? context;
            switch (kind)
            {
                case Kind.Activity:
                    target.StartActivity(new Intent(Intent));
                    break;
                case Kind.Broadcast:
                    target.SendBroadcast(new Intent(Intent));
                    break;
                case Kind.Service:
                    target.StartService(new Intent(Intent));
                    break;
            }
        }
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3
    }

    public class AlarmManager : Java.Lang.Object
    {
        static readonly Handler handler = new Handler(Looper.MainLooper);
        static readonly DateTime boot = DateTime.UtcNow;
        static readonly List<Tuple<PendingIntent, System.Action>> alarms = new List<Tuple<PendingIntent, System.Action>>();

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Cancel(operation);
            // Elapsed-realtime alarms count from the first use of this class, not from device boot
            // as SystemClock does on Android.
            var at = type == AlarmType.Rtc || type == AlarmType.RtcWakeup
                ? DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis).UtcDateTime
                : boot.AddMilliseconds(triggerAtMillis);
            Tuple<PendingIntent, System.Action> alarm = null;
            System.Action fire = () =>
            {
                lock (alarms)
                {
                    alarms.Remove(alarm);
                }
                operation.Send();
            };
            alarm = Tuple.Create(operation, fire);
            lock (alarms)
            {
                alarms.Add(alarm);
            }
            // Fires at the exact time asked for; newer Android releases treat Set as inexact and
            // may defer the alarm to batch it with others.
            handler.PostDelayed(fire, Math.Max(0, (long)(at - DateTime.UtcNow).TotalMilliseconds));
        }

        public void Cancel(PendingIntent operation)
        {
            lock (alarms)
            {
                foreach (var alarm in alarms.Where(a => a.Item1.Matches(operation)).ToList())
                {
                    handler.RemoveCallbacks(alarm.Item2);
                    alarms.Remove(alarm);
                }
            }
        }
    }
}
