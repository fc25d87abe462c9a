// Stand-in for Google Play services' availability check (Xamarin.GooglePlayServices.Basement):
// this phone has Google Play services installed and up to date.
using Android.Content;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        // Missing (1), needs an update (2), disabled (3), invalid (9): the user can fix these.
        public bool IsUserResolvableError(int errorCode) => errorCode == 1 || errorCode == 2 || errorCode == 3 || errorCode == 9;

        public string GetErrorString(int errorCode) => "Google Play services error " + errorCode;
    }
}
