// Stand-in for Android.Content.Context: the app's context on the host.
namespace Android.Content
{
    public abstract class Context
    {
    }

    public class ContextWrapper : Context
    {
    }
}
