// Stand-ins for the Android initialisers of Xamarin.Essentials (Platform.Init) and Xamarin.Forms.Maps
// (Xamarin.FormsMaps.Init). The stand-in Essentials and Maps (stubs/Device) need no activity.
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle) { }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(Activity activity, Bundle bundle) { }
    }
}
