// Stand-in for Android.Runtime: the binding glue the app's code names.
using System;

namespace Android.Runtime
{
    /// <summary>
    /// No JNI lies behind these types: JavaCast is a plain C# cast that throws when the object is
    /// not a T, unlike Android's JNI conversion.
    /// </summary>
    public interface IJavaObject
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Host: an exception escaped a callback the host ran (Android raises it the same way).</summary>
        public static bool RaiseThrowable(Exception exception)
        {
            var args = new RaiseThrowableEventArgs(exception);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    public static class Extensions
    {
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject
        {
            return instance == null ? null : (T)instance;
        }
    }
}
