// Stand-in for Firebase Cloud Messaging on the phone (Xamarin.Firebase.Common, .Iid, .Messaging): the app's
// services are created and called by the phone (GroupDiscount.Stubs.Phone.DeliverPush / RefreshPushToken).
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        static FirebaseApp instance;

        public static FirebaseApp InitializeApp(Context context) => instance ??= new FirebaseApp();
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>This device's registration token (null until one is issued).</summary>
        public string Token { get; internal set; }
    }

    public abstract class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh() { }
    }
}

namespace Firebase.Messaging
{
    public abstract class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification notification;

        public RemoteMessage(string from, IDictionary<string, string> data, Notification notification)
        {
            From = from;
            Data = data;
            this.notification = notification;
        }

        public string From { get; }
        public IDictionary<string, string> Data { get; }

        /// <summary>The notification part of the message, or null for a data-only message.</summary>
        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            public Notification(string title, string body) { Title = title; Body = body; }
            public string Title { get; }
            public string Body { get; }
        }
    }
}
