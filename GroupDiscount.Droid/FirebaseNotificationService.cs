/*
 * Shows Firebase data messages as Android notifications unless the user is already viewing the
 * group the message belongs to. OnMessageReceived reads the "message" and "groupid" data fields,
 * drops blank messages, and checks the app's "GroupOpen" property. SendNotification builds a
 * notification whose tap opens MainActivity with the group id passed along as an extra.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Firebase.Messaging;
using WindowsAzure.Messaging;

namespace GroupDiscount.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        const string TAG = "FirebaseNotificationService";
        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug(TAG, "From: " + message.From);

            string messageBody = message.Data["message"];
            string groupID = message.Data["groupid"];
            
            if (string.IsNullOrWhiteSpace(messageBody))
                return;

            Log.Debug(TAG, "Notification message body: " + messageBody);
            // With no running app or no "GroupOpen" key this is true and the second test is false,
            // so the two branches never both fire.
            if (Xamarin.Forms.Application.Current?.Properties.ContainsKey("GroupOpen") != true)
            {
                SendNotification(messageBody, groupID);
            }           
            // Example: with "GroupOpen" set to "12", a message for group "12" is suppressed and
            // one for group "7" is shown.
            if (Xamarin.Forms.Application.Current?.Properties.ContainsKey("GroupOpen") == true && Xamarin.Forms.Application.Current.Properties["GroupOpen"].ToString() != groupID)
            {
               
                SendNotification(messageBody, groupID);
            }            
        }

        void SendNotification(string messageBody, string groupID)
        {
            var intent = new Intent(this, typeof(MainActivity));
            // ClearTop brings an existing MainActivity instance forward and removes the activities
            // above it.
            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra("groupid", groupID);

            // OneShot means the intent can be used only once; UpdateCurrent puts this push's group
            // into a pending intent still unused from an earlier push, which Android hands back.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent);


            var notificationBuilder = new NotificationCompat.Builder(this)
                .SetSmallIcon(Resource.Drawable.notification_template_icon_bg)               
                .SetContentTitle("ValleTia! London")
                .SetContentText(messageBody)
                .SetContentIntent(pendingIntent)
                .SetAutoCancel(true)
                .SetLargeIcon(BitmapFactory.DecodeResource(Resources, Resource.Drawable.logo))
                .SetShowWhen(false);
                              

            // From Android O onward a notification needs a channel; the id comes from
            // MainActivity.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                notificationBuilder.SetChannelId(MainActivity.CHANNEL_ID);
            }
            
            var notificationManager = NotificationManager.FromContext(this);
            // Because the id is always 0, each new notification replaces the previous one, so only
            // the latest message stays visible.
            notificationManager.Notify(0, notificationBuilder.Build());
        }
    }
}
