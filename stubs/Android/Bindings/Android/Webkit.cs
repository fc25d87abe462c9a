// Stand-in for Android.Webkit.CookieManager (Mono.Android). No web view on this phone keeps cookies
// (sign-in goes through the device's accounts), so there are none to remove.
namespace Android.Webkit
{
    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new CookieManager();

        public void RemoveAllCookie() { }
    }
}
