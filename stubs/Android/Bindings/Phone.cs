// The phone's own state (no Android API stands behind it): the accounts signed in on the device, what
// the app sent out (notifications, started activities, opened URIs, shown ads), and the Firebase side of
// the phone: delivering a push message and issuing a registration token (kept with the app's files) to the
// app's services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Firebase.Iid;
using Firebase.Messaging;

namespace GroupDiscount.Stubs
{
    public static class Phone
    {
        /// <summary>The device's Google account (its token for sign-in); null: no account, sign-in is cancelled.</summary>
        public static string GoogleAccount { get; set; }
        /// <summary>The device's Facebook account (its access token); null: no account, login is cancelled.</summary>
        public static string FacebookAccount { get; set; }

        public static List<Notification> Notifications { get; } = new List<Notification>();
        public static List<Intent> StartedActivities { get; } = new List<Intent>();
        public static List<string> OpenedUris { get; } = new List<string>();
        public static int AdsShown { get; set; }

        /// <summary>Firebase delivers a push message: the app's messaging service receives it.</summary>
        public static void DeliverPush(IDictionary<string, string> data, string title = null, string body = null)
        {
            var notification = title == null && body == null ? null : new RemoteMessage.Notification(title, body);
            var service = (FirebaseMessagingService)CreateService(typeof(FirebaseMessagingService));
            service.OnMessageReceived(new RemoteMessage("fcm", new Dictionary<string, string>(data), notification));
        }

        static string TokenFile => Path.Combine(Screen.AppFolder, "firebase-token");

        /// <summary>Firebase starting with the app: the first start on this phone issues a token, as Firebase does
        /// after an install; later starts reuse the kept one.</summary>
        internal static void StartFirebase()
        {
            if (File.Exists(TokenFile)) FirebaseInstanceId.Instance.Token = File.ReadAllText(TokenFile);
            else RefreshPushToken(Guid.NewGuid().ToString("N"));
        }

        /// <summary>Firebase issues a new registration token: it is kept, and the app's instance id service is told.</summary>
        public static void RefreshPushToken(string token)
        {
            File.WriteAllText(TokenFile, token);
            FirebaseInstanceId.Instance.Token = token;
            ((FirebaseInstanceIdService)CreateService(typeof(FirebaseInstanceIdService))).OnTokenRefresh();
        }

        // Android finds the app's service from the manifest; here, the loaded class deriving from the base.
        static object CreateService(Type serviceBase)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                var type = types.FirstOrDefault(t => !t.IsAbstract && serviceBase.IsAssignableFrom(t));
                if (type != null)
                    return Activator.CreateInstance(type);
            }
            throw new InvalidOperationException("The app has no service deriving from " + serviceBase.Name);
        }

        public static void Reset()
        {
            GoogleAccount = null;
            FacebookAccount = null;
            lock (Notifications) Notifications.Clear();
            lock (PendingIntent.Kept) PendingIntent.Kept.Clear();
            lock (StartedActivities) StartedActivities.Clear();
            lock (OpenedUris) OpenedUris.Clear();
            AdsShown = 0;
            FirebaseInstanceId.Instance.Token = null;
        }
    }
}
