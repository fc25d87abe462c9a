// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res (Mono.Android): the context the
// app's activities and services are, intents with extras, the manifest enums, and the display's resources.
using System;
using Android.App;
using Android.OS;
using Android.Util;
using GroupDiscount.Stubs;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public virtual Res.Resources Resources => Res.Resources.System;

        public virtual Java.Lang.Object GetSystemService(string name)
            => name == NotificationService ? NotificationManager.Instance : null;

        public virtual void StartActivity(Intent intent)
        {
            lock (Phone.StartedActivities) Phone.StartedActivities.Add(intent);
        }
    }

    [Flags]
    public enum ActivityFlags { ClearTop = 0x04000000, SingleTop = 0x20000000, NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, System.Type type) { Component = type; }

        public string Action { get; }
        public string Type { get; private set; }

        /// <summary>The activity class the intent is addressed to.</summary>
        public System.Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        /// <summary>The extras, or null when none were put.</summary>
        public Bundle Extras { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            (Extras ??= new Bundle()).PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            (Extras ??= new Bundle()).PutStringArray(name, value);
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        /// <summary>Same action, type and class (the stand-in has no data or categories); extras are not compared.</summary>
        public bool FilterEquals(Intent other) => other != null && Action == other.Action && Type == other.Type && Component == other.Component;

        public Intent ReplaceExtras(Intent src)
        {
            Extras = src.Extras;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    public enum Permission { Granted = 0, Denied = -1 }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        /// <summary>The system's resources: this phone's display (a 2x phone screen).</summary>
        public static Resources System { get; } = new Resources();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { Density = 2f, ScaledDensity = 2f };
    }
}
