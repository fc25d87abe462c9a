// Stand-in for Android.OS (Mono.Android): bundles of extras and the phone's platform version.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void PutString(string key, string value) => values[key] = value;

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;

        public void PutStringArray(string key, string[] value) => values[key] = value;

        public string[] GetStringArray(string key) => values.TryGetValue(key, out var v) ? v as string[] : null;

        public ICollection<string> KeySet() => values.Keys;
    }

    public enum BuildVersionCodes { Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29 }

    public static class Build
    {
        /// <summary>
        /// SdkInt is fixed here; on a device it reports the running platform's API level.
        /// </summary>
        public static class VERSION
        {
            /// <summary>This phone runs Android 10.</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }
}
