// Stand-in for the Facebook Android SDK (Xamarin.Facebook.Android / .Login.Android). Logging in starts
// the SDK's login activity; here that activity signs in with the phone's Facebook account
// (GroupDiscount.Stubs.Phone.FacebookAccount; none = the user cancels) and returns its result to the
// calling activity's OnActivityResult, which hands it to the callback manager, which calls the callback.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.App;
using Android.Content;
using GroupDiscount.Stubs;

namespace Xamarin.Facebook
{
    public interface IFacebookCallback : Android.Runtime.IJavaObject
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public class FacebookException : Exception
    {
        public FacebookException(string message) : base(message) { }
    }

    public interface ICallbackManager : Android.Runtime.IJavaObject
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();
    }

    class CallbackManager : Java.Lang.Object, ICallbackManager
    {
        readonly Dictionary<int, Action<int, Intent>> callbacks = new Dictionary<int, Action<int, Intent>>();

        internal void RegisterCallback(int requestCode, Action<int, Intent> callback) => callbacks[requestCode] = callback;

        public bool OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (!callbacks.TryGetValue(requestCode, out var callback))
                return false;
            callback(resultCode, data);
            return true;
        }
    }

    public class AccessToken : Java.Lang.Object
    {
        internal AccessToken(string token) { Token = token; }
        public string Token { get; }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object
    {
        internal LoginResult(AccessToken accessToken) { AccessToken = accessToken; }
        public AccessToken AccessToken { get; }
    }

    public class LoginManager : Java.Lang.Object
    {
        const int LoginRequestCode = 0xface;
        const string TokenExtra = "access_token";

        public static LoginManager Instance { get; } = new LoginManager();

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
        {
            ((CallbackManager)callbackManager).RegisterCallback(LoginRequestCode, (resultCode, data) =>
            {
                // Any result other than Ok becomes OnCancel in this stub, so OnError is never
                // called; the real SDK reports login failures through OnError.
                if (resultCode == (int)Result.Ok)
                    callback.OnSuccess(new LoginResult(new AccessToken(data.Extras.GetString(TokenExtra))));
                else
                    callback.OnCancel();
            });
        }

        /// <summary>
        /// permissions is ignored here, unlike the real SDK, which asks the user to grant those
        /// read permissions.
        /// </summary>
        public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions)
        {
            // The login activity's answer arrives later on the main thread, as onActivityResult does.
            var account = Phone.FacebookAccount;
            var data = new Intent();
            if (account != null)
                data.PutExtra(TokenExtra, account);
            var resultCode = account != null ? Result.Ok : Result.Canceled;
            var mainThread = SynchronizationContext.Current;
            if (mainThread != null)
                mainThread.Post(_ => activity.PerformActivityResult(LoginRequestCode, resultCode, data), null);
            else
                activity.PerformActivityResult(LoginRequestCode, resultCode, data);
        }
    }
}
