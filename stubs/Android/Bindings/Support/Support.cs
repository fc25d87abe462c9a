// Stand-in for the Android support libraries (Xamarin.Android.Support.v4 / v7.AppCompat):
// NotificationCompat.Builder and AppCompatActivity.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context) { }

            public Builder SetSmallIcon(int icon) { notification.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetAutoCancel(bool autoCancel) { notification.AutoCancel = autoCancel; return this; }
            /// <summary>
            /// SetLargeIcon and SetShowWhen ignore their argument in this stub, unlike the support
            /// library's Builder, which puts both on the notification it builds.
            /// </summary>
            public Builder SetLargeIcon(Bitmap icon) => this;
            public Builder SetShowWhen(bool show) => this;
            public Builder SetChannelId(string channelId) { notification.ChannelId = channelId; return this; }

            public Notification Build() => notification;
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Activity
    {
    }
}
