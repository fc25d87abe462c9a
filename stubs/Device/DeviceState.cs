// Stands in for the phone's own state that the device plugins read (network, photo gallery, the user's
// answer to permission prompts); tests and the launcher set it.
using System.Collections.Generic;

namespace GroupDiscount.Stubs
{
    public static class DeviceState
    {
        static bool networkAvailable = true;

        /// <summary>Network on/off. A change raises Plugin.Connectivity's and Essentials' ConnectivityChanged.</summary>
        public static bool NetworkAvailable
        {
            get => networkAvailable;
            set
            {
                if (networkAvailable == value) return;
                networkAvailable = value;
                Plugin.Connectivity.CrossConnectivity.Raise(value);
                Xamarin.Essentials.Connectivity.Raise();
            }
        }

        /// <summary>Paths of the photo files in the gallery; the picker returns the first.</summary>
        public static List<string> Gallery { get; } = new List<string>();

        /// <summary>What the user answers to a permission request: true taps Allow.</summary>
        public static bool AllowPermissions { get; set; } = true;

        /// <summary>A fresh device: network on, empty gallery, nothing granted, no event subscribers.</summary>
        public static void Reset()
        {
            networkAvailable = true;
            Gallery.Clear();
            AllowPermissions = true;
            Plugin.Permissions.CrossPermissions.Granted.Clear();
            Plugin.Connectivity.CrossConnectivity.Clear();
            Xamarin.Essentials.Connectivity.Clear();
        }
    }
}
