// Stands in for Microsoft.AppCenter (+ .Analytics, .Crashes): there is no App Center service here, so started
// services and tracked events go to the debug trace only.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        internal static readonly HashSet<Type> Started = new HashSet<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            lock (Started) foreach (var s in services) Started.Add(s);
            Debug.WriteLine("AppCenter started: " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (AppCenter.Started) if (!AppCenter.Started.Contains(typeof(Analytics))) return;
            Debug.WriteLine("Analytics event: " + name);
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes { }
}
