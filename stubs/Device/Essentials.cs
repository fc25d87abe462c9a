// Stands in for Xamarin.Essentials (Connectivity, DeviceInfo, DeviceDisplay): answers from the stand-in phone.
// Platform.Init(Activity, Bundle) needs Android types and lives in stubs/Android.
using System;
using GroupDiscount.Stubs;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;
        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        /// <summary>
        /// Only Internet or None can come from DeviceState's flag here; Xamarin.Essentials reads
        /// the platform's current connection and can also report Local, ConstrainedInternet or
        /// Unknown.
        /// </summary>
        public static NetworkAccess NetworkAccess => DeviceState.NetworkAvailable ? NetworkAccess.Internet : NetworkAccess.None;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// Handlers run at once on the thread that set the flag, whereas Xamarin.Essentials raises
        /// this event on the main thread.
        /// </summary>
        internal static void Raise() => ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess));
        internal static void Clear() => ConnectivityChanged = null;
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => name == other.name;
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
        public override string ToString() => name ?? string.Empty;
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
    }

    public static class DeviceInfo
    {
        // The stand-in phone is an Android device.
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density) { Width = width; Height = height; Density = density; }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        // A common portrait phone screen in pixels (1080x1920 at xxhdpi).
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920, 3);
    }
}
