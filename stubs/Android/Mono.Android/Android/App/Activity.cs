// Stand-in for Android.App.Activity: one screen of the app, driven by the launcher.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }
    }
}
