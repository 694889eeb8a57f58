// Stand-in for Android.Support.V4.App (support library): NotificationManagerCompat over the tray of
// Android.App.NotificationManager, NotificationCompat's builder, and TaskStackBuilder.
using Android.App;
using Android.Content;

namespace Android.Support.V4.App
{
    /// <summary>
    /// The builder fills one Notification in place and returns that same object from every Build
    /// call, where Android builds a new one each time.
    /// </summary>
    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        readonly NotificationManager manager;

        NotificationManagerCompat(NotificationManager manager)
        {
            this.manager = manager;
        }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat(NotificationManager.FromContext(context));

        public void Notify(int id, Notification notification) => manager.Notify(id, notification);

        public void Notify(string tag, int id, Notification notification) => manager.Notify(tag, id, notification);

        public void Cancel(int id) => manager.Cancel(id);

        public void Cancel(string tag, int id) => manager.Cancel(tag, id);

        public void CancelAll() => manager.CancelAll();
    }

    public class NotificationCompat : Java.Lang.Object
    {
        public const int PriorityMax = 2;

        public abstract class Style : Java.Lang.Object
        {
            internal abstract void Apply(Notification notification);
        }

        public class BigTextStyle : Style
        {
            string bigText;

            public BigTextStyle BigText(string text)
            {
                bigText = text;
                return this;
            }

            /// <summary>
            /// The big text replaces the content text here; Android keeps both and shows the big
            /// text only when expanded.
            /// </summary>
            internal override void Apply(Notification notification)
            {
                if (bigText != null)
                    notification.Text = bigText;
            }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();
            Style style;

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            /// <summary>
            /// Priority, like the defaults below, is dropped, where Android's builder sets it on
            /// the notification.
            /// </summary>
            public Builder SetPriority(int priority) => this;

            public Builder SetCategory(string category)
            {
                notification.Category = category;
                return this;
            }

            public Builder SetStyle(Style style)
            {
                this.style = style;
                return this;
            }

            public Builder SetDefaults(int defaults) => this;

            public Builder SetSmallIcon(int icon)
            {
                notification.SmallIcon = icon;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder AddAction(int icon, string title, PendingIntent intent)
            {
                notification.Actions.Add(new Notification.Action(icon, title, intent));
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Notification Build()
            {
                style?.Apply(notification);
                return notification;
            }
        }
    }

    /// <summary>A back stack of activity intents started together from one pending intent.</summary>
    public sealed class TaskStackBuilder : Java.Lang.Object
    {
        readonly Context context;
        Intent last;

        TaskStackBuilder(Context context)
        {
            this.context = context;
        }

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder(context);

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            // Only the last intent is kept, so the pending intent starts just that activity, where
            // Android starts the whole stack.
            last = nextIntent;
            return this;
        }

        public PendingIntent GetPendingIntent(int requestCode, int flags) => PendingIntent.GetActivity(context, requestCode, last, (PendingIntentFlags)flags);
    }
}
