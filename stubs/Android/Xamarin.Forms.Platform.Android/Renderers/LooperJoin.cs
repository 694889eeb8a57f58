// Stand-in for the Android main looper behind Xamarin.Forms.Platform.Android: Android's Handler
// messages (Android.OS.Looper) run on the same main-thread queue as Forms' (MainLoop), as on a phone.
using System;
using Android.OS;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Xamarin.Forms.Platform.Android
{
    static class LooperJoin
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Join()
        {
            Looper.Wakeup = delay => MainLoop.StartTimer(delay, () =>
            {
                Looper.DispatchDue();
                return false;
            });
        }
    }
}
