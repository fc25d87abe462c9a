// Stands in for Plugin.Connectivity (Xam.Plugin.Connectivity): reads the stand-in phone's network flag.
using System;
using GroupDiscount.Stubs;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        static readonly Implementation current = new Implementation();
        public static IConnectivity Current => current;

        internal static void Raise(bool connected) => current.Raise(connected);
        internal static void Clear() => current.Clear();

        sealed class Implementation : IConnectivity
        {
            /// <summary>
            /// IsConnected reads DeviceState.NetworkAvailable instead of asking the operating
            /// system, which is what Plugin.Connectivity does.
            /// </summary>
            public bool IsConnected => DeviceState.NetworkAvailable;
            public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
            internal void Raise(bool connected) => ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = connected });
            internal void Clear() => ConnectivityChanged = null;
        }
    }
}
