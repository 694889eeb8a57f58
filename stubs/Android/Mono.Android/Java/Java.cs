// Stand-in for the Java.* types of Mono.Android: Java.Lang.Object (base of every Android reference
// type), Java.Lang.Long, Java.Util.UUID and Java.IO.File, as the app's code uses them.
using System;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        public Object()
        {
        }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Long : Object
    {
        readonly long value;

        public Long(long value)
        {
            this.value = value;
        }

        public long LongValue() => value;

        public override string ToString() => value.ToString();
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid value;

        /// <summary>Sixteen bytes in network order, as a beacon sends them.</summary>
        public UUID(byte[] bytes)
        {
            var b = (byte[])bytes.Clone();
            Array.Reverse(b, 0, 4);
            Array.Reverse(b, 4, 2);
            Array.Reverse(b, 6, 2);
            value = new Guid(b);
        }

        public override string ToString() => value.ToString();
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }
}

namespace Java.Net
{
    /// <summary>Only imported by the app; the stand-in keeps the namespace.</summary>
    public class URL : Java.Lang.Object
    {
    }
}
