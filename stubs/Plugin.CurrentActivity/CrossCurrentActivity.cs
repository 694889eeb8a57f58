// Stand-in for Plugin.CurrentActivity's CrossCurrentActivity: holds the activity the app's lifecycle
// callbacks last reported.
using Android.App;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }
        }

        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }
}
