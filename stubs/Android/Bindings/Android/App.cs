// Stand-in for Android.App (Mono.Android): activities with the lifecycle the system drives, services,
// the manifest attributes, notification channels, the notification manager and pending intents.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using GroupDiscount.Stubs;

namespace Android.App
{
    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    public class Activity : Context
    {
        /// <summary>The intent that started the activity (a launcher intent has no extras).</summary>
        public Intent Intent { get; set; } = new Intent();
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnPause() { }
        protected virtual void OnResume() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void Finish() => IsFinishing = true;

        // What the Android system calls.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        public void PerformPause() => OnPause();
        public void PerformResume() => OnResume();
        public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public class Service : Context
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool HardwareAccelerated { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id; Name = name; Importance = importance;
        }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    /// <summary>A posted notification as the phone shows it (built by NotificationCompat.Builder).</summary>
    public class Notification : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string ChannelId { get; internal set; }
        public int SmallIcon { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        /// <summary>The intent a tap on the notification sends.</summary>
        public Intent Intent => ContentIntent?.Intent;
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        internal readonly Dictionary<string, NotificationChannel> Channels = new Dictionary<string, NotificationChannel>();

        public static NotificationManager FromContext(Context context) => Instance;

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (Channels) Channels[channel.Id] = channel;
        }

        public void Notify(int id, Notification notification)
        {
            notification.Id = id;
            lock (Phone.Notifications) Phone.Notifications.Add(notification);
        }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x08000000, Immutable = 0x04000000 }

    /// <summary>
    /// The system keeps pending intents: asking again with the same request code, flags and an intent equal by
    /// FilterEquals (extras not compared) returns the kept one, with its old extras unless UpdateCurrent
    /// (CancelCurrent drops it first, NoCreate creates none); a OneShot one is dropped once sent.
    /// </summary>
    public class PendingIntent : Java.Lang.Object
    {
        const PendingIntentFlags NotKept = PendingIntentFlags.NoCreate | PendingIntentFlags.CancelCurrent | PendingIntentFlags.UpdateCurrent;
        internal static readonly List<PendingIntent> Kept = new List<PendingIntent>();

        PendingIntent(int requestCode, Intent intent, PendingIntentFlags flags)
        {
            RequestCode = requestCode; Intent = intent; Flags = flags;
        }
        public int RequestCode { get; }
        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Kept)
            {
                var kept = Kept.Find(p => p.RequestCode == requestCode && p.Flags == (flags & ~NotKept) && p.Intent.FilterEquals(intent));
                if (kept != null && flags.HasFlag(PendingIntentFlags.CancelCurrent)) { Kept.Remove(kept); kept = null; }
                if (kept != null && flags.HasFlag(PendingIntentFlags.UpdateCurrent)) kept.Intent.ReplaceExtras(intent);
                if (kept != null || flags.HasFlag(PendingIntentFlags.NoCreate)) return kept;
                Kept.Add(kept = new PendingIntent(requestCode, intent, flags & ~NotKept));
                return kept;
            }
        }

        /// <summary>Sends it (a tap on its notification): the intent to deliver; a OneShot one is then dropped.</summary>
        internal Intent Send()
        {
            if (Flags.HasFlag(PendingIntentFlags.OneShot)) lock (Kept) Kept.Remove(this);
            return Intent;
        }
    }
}
