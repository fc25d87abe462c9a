/*
 * Android service that receives Firebase token refreshes and stores each new token under the
 * "PushChannel" application property. Two helpers register a token with Azure Notification Hubs.
 * SendRegistrationToServer registers a template directly with the hub, tagged with the stored user
 * id, and saves the registration id and token. SendRegistrationTokenToAzureNotificationHub hands
 * the token to AzureNotificationHubService on a pool thread. Both use the same template payload
 * with "message" and "groupid" fields.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Util;
using Firebase.Iid;
using WindowsAzure.Messaging;
using Xamarin.Forms;
using GroupDiscount.DataManagers;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Application = Xamarin.Forms.Application;

namespace GroupDiscount.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class FirebaseRegistrationService : FirebaseInstanceIdService
    {
        const string TAG = "FirebaseRegistrationService";
        NotificationHub hub;

        public override async void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            Log.Debug(TAG, "Refreshed token: " + refreshedToken);
            
            // SavePropertiesAsync persists the dictionary so the token is still there after a
            // restart.
            Application.Current.Properties["PushChannel"] = refreshedToken;
            await Application.Current.SavePropertiesAsync();
        }

        async void SendRegistrationToServer(string token)
        {
            // Register with Notification Hubs

            hub = new NotificationHub("ValleTia", "Endpoint=sb://valletia.servicebus.windows.net/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<your-shared-access-key>", this);
            // Stays empty when no "UserID" is stored, and the registration is then untagged.
            var tags = new List<string>() { };

            if (Application.Current.Properties.ContainsKey("UserID"))
            {
                tags.Add(Application.Current.Properties["UserID"].ToString());
            }
            var template = "{\"data\":{\"message\":\"$(messageParam)\",\"groupid\":\"$(id)\"}}";
            // RegisterTemplate is a blocking call that runs on this thread; its RegistrationId is
            // kept.
            var regID = hub.RegisterTemplate(token, "BranoFen", template, tags.ToArray()).RegistrationId;

            // This writes the same "InstallationID" key that AzureNotificationHubService sets.
            Application.Current.Properties["InstallationID"] = regID;
            Application.Current.Properties["PushChannel"] = token;
            await Application.Current.SavePropertiesAsync();

            Log.Debug(TAG, "Successful registration of ID " + regID);
        }

        void SendRegistrationTokenToAzureNotificationHub(string token)
        {          
            // Task.Run starts the registration and returns without waiting; failures are logged
            // inside RegisterAsync.
            Task.Run(async () =>
            {
                await AzureNotificationHubService.RegisterAsync(GroupDiscount.DataManagers.BackendManager.DefaultManager.CurrentClient.GetPush(), token);
            });            
        }
    }
}
