// Stand-in for Android.Content.Context and ContextWrapper: the app's context on the host. It holds
// the phone's system services, broadcast receivers (sticky HEADSET_PLUG from StandIn.DeviceState),
// started services, and hands activity starts to the host through ActivityStartRequested.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string WindowService = "window";
        public const string PowerService = "power";
        public const string BluetoothService = "bluetooth";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";

        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
        static readonly List<Tuple<BroadcastReceiver, IntentFilter, Context>> receivers = new List<Tuple<BroadcastReceiver, IntentFilter, Context>>();
        static readonly Dictionary<string, Intent> stickyBroadcasts = new Dictionary<string, Intent>();
        static readonly Dictionary<Type, Service> runningServices = new Dictionary<Type, Service>();
        static int startId;
        Resources resources;

        static Context()
        {
            StandIn.DeviceState.HeadsetChanged += (s, e) => SendHeadsetPlug();
            SendHeadsetPlug();
        }

        static void SendHeadsetPlug()
        {
            var intent = new Intent(Media.AudioManager.ActionHeadsetPlug).PutExtra("state", StandIn.DeviceState.IsHeadsetPlugged ? 1 : 0);
            lock (stickyBroadcasts)
            {
                stickyBroadcasts[intent.Action] = intent;
            }
            Application.Context?.SendBroadcast(intent);
        }

        /// <summary>Host: an activity start the app asked for (the host shows or brings up the activity).</summary>
        public static event EventHandler<Intent> ActivityStartRequested;

        /// <summary>Host: the services started and not yet stopped.</summary>
        public static IReadOnlyList<Service> RunningServices
        {
            get { lock (runningServices) return runningServices.Values.ToList(); }
        }

        public virtual Context ApplicationContext => Application.Context;

        public virtual string PackageName => AppPackage.Name;

        public virtual PackageManager PackageManager => new PackageManager();

        public virtual Resources Resources => resources ?? (resources = new Resources(GetType().Assembly));

        public virtual Java.IO.File CacheDir
        {
            get
            {
                var path = System.IO.Path.Combine(StandIn.DeviceState.DataFolder, "cache");
                System.IO.Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (services)
            {
                if (!services.TryGetValue(name, out var service))
                {
                    switch (name)
                    {
                        case AudioService: service = new Media.AudioManager(); break;
                        case WindowService: service = new Views.WindowManager(); break;
                        case PowerService: service = new OS.PowerManager(); break;
                        case BluetoothService: service = new Bluetooth.BluetoothManager(); break;
                        case LocationService: service = new Locations.LocationManager(); break;
                        case NotificationService: service = new NotificationManager(); break;
                        case AlarmService: service = new AlarmManager(); break;
                        default: return null;
                    }
                    services[name] = service;
                }
                return service;
            }
        }

        /// <summary>Registers the receiver and returns the sticky broadcast for the filter, or null.</summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add(Tuple.Create(receiver, filter, this));
            }
            lock (stickyBroadcasts)
            {
                // The sticky intent is only returned; Android also delivers it to the new
                // receiver's OnReceive right after registration.
                return filter.Actions.Select(a => stickyBroadcasts.TryGetValue(a, out var i) ? i : null).FirstOrDefault(i => i != null);
            }
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                if (receivers.RemoveAll(r => r.Item1 == receiver) == 0)
                    throw new ArgumentException("Receiver not registered: " + receiver);
            }
        }

        /// <summary>Explicit intents go to a new receiver of their class, others to the registered receivers whose filter matches.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            if (intent.Component != null)
            {
                var receiver = (BroadcastReceiver)Activator.CreateInstance(intent.Component);
                receiver.OnReceive(this, intent);
                return;
            }
            List<Tuple<BroadcastReceiver, IntentFilter, Context>> matching;
            lock (receivers)
            {
                matching = receivers.Where(r => r.Item2.Actions.Contains(intent.Action)).ToList();
            }
            // Receivers run synchronously on the sender's thread before SendBroadcast returns;
            // Android delivers broadcasts asynchronously on the main thread.
            foreach (var r in matching)
                r.Item1.OnReceive(r.Item3, intent);
        }

        public virtual ComponentName StartService(Intent service)
        {
            Service instance;
            bool created = false;
            lock (runningServices)
            {
                if (!runningServices.TryGetValue(service.Component, out instance))
                {
                    instance = (Service)Activator.CreateInstance(service.Component);
                    runningServices[service.Component] = instance;
                    created = true;
                }
            }
            // OnCreate and OnStartCommand run on the caller's thread before StartService returns;
            // Android posts them to the main thread after the call.
            if (created)
                instance.OnCreate();
            instance.OnStartCommand(service, 0, ++startId);
            return new ComponentName(service.Component);
        }

        public virtual bool StopService(Intent service)
        {
            Service instance;
            lock (runningServices)
            {
                if (!runningServices.TryGetValue(service.Component, out instance))
                    return false;
                runningServices.Remove(service.Component);
            }
            instance.OnDestroy();
            return true;
        }

        public virtual void StartActivity(Intent intent)
        {
            // No flag check here: on Android, starting an activity from a context that is not an
            // activity without ActivityFlags.NewTask throws.
            ActivityStartRequested?.Invoke(this, intent);
        }

        /// <summary>
        /// Reports success without creating the service or ever notifying the connection, which has
        /// no callbacks here; Android creates the service and calls the connection's
        /// OnServiceConnected.
        /// </summary>
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) => true;

        /// <summary>Granted unless the person denies it on the phone (StandIn.DeviceState; both location permissions are "Location" there).</summary>
        public virtual Permission CheckSelfPermission(string permission) =>
            StandIn.DeviceState.IsPermissionGranted(permission.EndsWith("_LOCATION") ? "Location" : permission) ? Permission.Granted : Permission.Denied;

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        public virtual void UnbindService(IServiceConnection conn)
        {
        }
    }

    public class ContextWrapper : Context
    {
    }

    public interface IServiceConnection
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }

        public bool Exported { get; set; }
    }

    [Flags]
    public enum Bind
    {
        None = 0,
        AutoCreate = 1
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();

        public IntentFilter(string action)
        {
            Actions.Add(action);
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Type type)
        {
            ClassName = type?.FullName;
        }

        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        ExcludeFromRecents = 0x800000,
        ClearTask = 0x8000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000
    }

    public enum TrimMemory
    {
        RunningModerate = 5,
        RunningLow = 10,
        RunningCritical = 15,
        UiHidden = 20,
        Background = 40,
        Moderate = 60,
        Complete = 80
    }
}
