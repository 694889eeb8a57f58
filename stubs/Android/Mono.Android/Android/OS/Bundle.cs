// Stand-in for Android.OS.Bundle: saved state handed to OnCreate.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
    }
}
