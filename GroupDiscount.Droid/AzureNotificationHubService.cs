/*
 * Registers a device push token with the mobile backend's push endpoint using a template that
 * carries a message and a group id. It then stores the resulting installation id in the
 * Xamarin.Forms application properties and posts that id, together with the stored user id, to the
 * backend "UpdateTags" API. Every exception in the sequence is caught and logged, so the awaiting
 * caller sees no failure.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Util;
using Firebase.Iid;
using Firebase.Messaging;
using GroupDiscount;
using GroupDiscount.DataManagers;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json.Linq;
using WindowsAzure.Messaging;
using Application = Xamarin.Forms.Application;

namespace GroupDiscount.Droid
{
    public class AzureNotificationHubService
    {
        const string TAG = "AzureNotificationHubService";
        public static async Task RegisterAsync(Push push, string token)
        {
                try
                {
                    // The hub fills $(messageParam) and $(id) from each send's properties,
                    // producing a data payload with the "message" and "groupid" keys that the
                    // Firebase message handler reads.
                    JObject templates = new JObject();
                    templates["genericMessage"] = new JObject
                    {
                        {"body", "{\"data\":{\"message\":\"$(messageParam)\",\"groupid\":\"$(id)\"}}"}
                    };
                    // Registration must finish first, because InstallationId is read from the push
                    // object right after it.
                    await push.RegisterAsync(token, templates);
                    Log.Info("Push Installation Id: ", push.InstallationId);
                    Application.Current.Properties["InstallationID"] = push.InstallationId;
                    await Application.Current.SavePropertiesAsync();
                    if (Application.Current.Properties.ContainsKey("InstallationID"))
                    {
                        System.Collections.Generic.IDictionary<string, string> nameValuePairs = new System.Collections.Generic.Dictionary<string, string>();
                        nameValuePairs.Add(new System.Collections.Generic.KeyValuePair<string, string>("Id", Application.Current.Properties["InstallationID"].ToString()));
                        // If no "UserID" property was stored, this indexer throws, and the catch
                        // below logs it instead of calling UpdateTags.
                        nameValuePairs.Add(new System.Collections.Generic.KeyValuePair<string, string>("tag", Application.Current.Properties["UserID"].ToString()));
                        await BackendManager.DefaultManager.CurrentClient.InvokeApiAsync("UpdateTags", System.Net.Http.HttpMethod.Post, nameValuePairs, CancellationToken.None);
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(TAG, "Could not register with Notification Hub: " + ex.Message);
                }
            }
    }
}
