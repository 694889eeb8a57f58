// Stand-in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android: starts Forms on the
// headless host (platform services, screen, idiom, system styles).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        /// <summary>Uris the app asked the phone to open (Device.OpenUri).</summary>
        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        /// <summary>Set when the app asked to quit.</summary>
        public static bool IsQuitRequested { get; internal set; }

        public static void SetFlags(params string[] flags) => Device.SetFlags(flags);

        /// <summary>
        /// Sets the platform services, the screen and the idiom, loads the app's assemblies (so
        /// DependencyService finds their [assembly: Dependency] types) and registers the system styles.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            LoadReferences(Assembly.GetCallingAssembly());
            if (activity != null)
            {
                LoadReferences(activity.GetType().Assembly);
            }
            RegisterDependencies();
            if (IsInitialized)
            {
                return;
            }
            Device.PlatformServices = new PlatformServices();
            Device.Info = new ScreenInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            HeadlessPlatform.Start();
            IsInitialized = true;
        }

        /// <summary>Registers the [assembly: Dependency] types of every loaded assembly, also when DependencyService has searched before they were loaded.</summary>
        static void RegisterDependencies()
        {
            var register = typeof(DependencyService).GetMethods().First(m => m.Name == nameof(DependencyService.Register) && m.GetGenericArguments().Length == 1 && m.GetParameters().Length == 0);
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var dependency in assembly.GetCustomAttributesData().Where(a => a.AttributeType == typeof(DependencyAttribute)))
                {
                    register.MakeGenericMethod((Type)dependency.ConstructorArguments[0].Value).Invoke(null, null);
                }
            }
        }

        static void LoadReferences(Assembly assembly)
        {
            var seen = new HashSet<string>();
            var pending = new Stack<Assembly>();
            pending.Push(assembly);
            while (pending.Count > 0)
            {
                foreach (var name in pending.Pop().GetReferencedAssemblies())
                {
                    if (!seen.Add(name.Name) || name.Name.StartsWith("System") || name.Name == "netstandard" || name.Name == "mscorlib")
                    {
                        continue;
                    }
                    try
                    {
                        pending.Push(Assembly.Load(name));
                    }
                    catch (Exception)
                    {
                        // An assembly the host does not have is one the app never reaches here.
                    }
                }
            }
        }
    }
}
