/*
 * Hosts the Android activity that starts the shared Forms app, provides Google and Facebook
 * sign-in to it, and opens group chats from intents that carry a "groupid" extra. OnCreate sets up
 * the platform libraries. It then either loads the app normally or, for a "groupid" intent, finds
 * the group's attraction in the local Chat.db3 cache or on the backend and loads the app on that
 * chat. OnNewIntent repeats the same lookup for intents that arrive while the activity is running,
 * and pushes a ChatScreen instead. AuthenticateFacebook starts the Facebook login,
 * OnActivityResult feeds its result to the callback manager, and one of the three callbacks
 * reports to the stored Login page.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Gms.Common;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Util;
using Firebase;
using Firebase.Iid;

using Firebase.Messaging;
using WindowsAzure.Messaging;
using Android.Content;
using Xamarin.Facebook;
using Android.Webkit;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.WindowsAzure.MobileServices;
using GroupDiscount.Screens;
using System.Linq;
using GroupDiscount.DataManagers;
using GroupDiscount.DataObjects;
using Application = Xamarin.Forms.Application;

namespace GroupDiscount.Droid
{
    /// <summary>
    /// SingleTop launch mode sends a new intent for the activity already on top to OnNewIntent
    /// rather than to a new instance, which is why group intents are handled in both OnCreate and
    /// OnNewIntent.
    /// </summary>
    [Activity(Label = "GrupOh! London", Icon = "@drawable/icon", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.AppCompat.Light.NoActionBar", LaunchMode = LaunchMode.SingleTop, HardwareAccelerated = true)]
    public class MainActivity : FormsAppCompatActivity, IAuthenticate, IFacebookCallback
    {

        /// <summary>
        /// Holds BackendManager.DefaultManager, the same instance the static calls below use, and
        /// serves the group and attraction lookups.
        /// </summary>
        BackendManager backendManager = BackendManager.DefaultManager;
        /// <summary>
        /// Holds the last result of AuthenticateGoogle; OnSuccess declares its own local user and
        /// leaves this field alone.
        /// </summary>
        MobileServiceUser user;
        bool FacebookLoginFailed = false;
        /// <summary>
        /// Login page to notify when the Facebook flow ends; AuthenticateFacebook sets it, and
        /// OnSuccess, OnCancel and OnError read it, so they would throw if they ran before it was
        /// set.
        /// </summary>
        Login loginPage;
        ICallbackManager callbackManager;
        public const string TAG = "MainActivity";
        /// <summary>
        /// This id is also used as the channel's visible name in CreateNotificationChannel.
        /// </summary>
        internal static readonly string CHANNEL_ID = "my_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;

        public async Task Unauthenticate()
        {
            // Clears the cookies that WebView holds before logging the client out, so a later web
            // sign-in does not start with the earlier session's cookies.
            CookieManager.Instance.RemoveAllCookie();
            await BackendManager.DefaultManager.CurrentClient.LogoutAsync();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Passes the result to the Permissions plugin so its pending permission requests
            // complete; the base implementation is not called.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public bool IsPlayServicesAvailable()
        {
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                // A resolvable error is only logged and the activity keeps running; any other
                // failure also closes the activity through Finish().
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                    Log.Debug(TAG, GoogleApiAvailability.Instance.GetErrorString(resultCode));
                else
                {
                    Log.Debug(TAG, "This device is not supported");
                    Finish();
                }
                // Both failure branches return false; OnCreate does not read the value, so startup
                // continues unless Finish() was called.
                return false;
            }
            else
            {
                Log.Debug(TAG, "Google Play Services is available.");
                return true;
            }
        }

        void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            var channelName = CHANNEL_ID;
            var channelDescription = string.Empty;
            // High importance lets notifications on this channel make sound and show as heads-up;
            // creating the same channel id again on a later start does not add a second channel.
            var channel = new NotificationChannel(CHANNEL_ID, channelName, NotificationImportance.High)
            {
                Description = channelDescription
            };

            var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        public async Task<MobileServiceUser> AuthenticateGoogle(string authority)
        {
            string message = string.Empty;
            try
            {
                user = await BackendManager.DefaultManager.CurrentClient.LoginAsync(this, MobileServiceAuthenticationProvider.Google, authority.Substring(8), new Dictionary<string, string> { { "access_type", "offline" } });
                if (user != null)
                {
                    // Replaces the signed-in user with the refreshed one so its token is current.
                    user = await BackendManager.DefaultManager.CurrentClient.RefreshUserAsync();
                    message = $"Da ok: {user.UserId}";
                }
            }
            catch (Exception ex)
            {
                // Errors are swallowed; the caller gets null, never a user from an earlier login.
                user = null;
                message = ex.Message;
            }
            return user;
        }

        protected override async void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            if (intent.Extras != null)
            {
                // Only intents with a "groupid" extra open a chat; any other new intent does
                // nothing here.
                if (intent.Extras.GetString("groupid") != null)
                {
                    string groupID = intent.Extras.GetString("groupid");

                    // Checks the top page, the last entry of NavigationStack; if it is not a
                    // ChatScreen a chat is opened, and otherwise the branch below opens one only
                    // for a different group.
                    if (Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 1].GetType() != typeof(ChatScreen))
                    {
                        List<UserAttractionInterestWithoutAttraction> presence = await App.Database.GetGroupsAsync();
                        // Local cache hit: the first matching group's AttractionID leads to the
                        // cached Attraction and its cached image.
                        if (presence.Where(i => i.GroupID == groupID).Count() > 0)
                        {
                            List<Attraction> temp = await App.Database.GetAttractionAsync(presence.Where(i => i.GroupID == groupID).First().AttractionID);
                            List<AttractionImages> images = await App.Database.GetAttractionImage(temp[0].AttractionID);
                            // A locally known attraction whose image was never saved opens without
                            // an image.
                            temp[0].Image = images.FirstOrDefault()?.image;
                            await App.Current.MainPage.Navigation.PushAsync(new ChatScreen(groupID, temp[0]));
                        }
                        else
                        {
                            // A group the backend no longer returns opens nothing.
                            var group = await backendManager.getGroup(groupID);
                            if (group.Count == 0) return;
                            List<AttractionImages> imagesList = await App.Database.GetAttractionImage(group[0].Attraction.AttractionID);
                            if (imagesList.Count > 0)
                            {
                                group[0].Attraction.Image = imagesList[0].image;
                            }
                            else
                            {
                                // No cached image: fetches the attraction from the backend with
                                // the stored "UserID" property, which must exist or the indexer
                                // throws, then caches its image so a later intent for this
                                // attraction finds it locally.
                                ObservableCollection<Attraction> thisAttraction = await backendManager.getAttraction("Attraction", Application.Current.Properties["UserID"].ToString(), group[0].Attraction.AttractionID.ToString());
                                await App.Database.SaveAttractionImageAsync(new AttractionImages() { attractionID = group[0].Attraction.AttractionID, image = thisAttraction[0].Image });
                                group[0].Attraction.Image = thisAttraction[0].Image;
                            }

                            // Saves a fresh Attraction, copied field by field, to the local cache.
                            await App.Database.SaveAttractionAsync(new Attraction() { AttractionID = group[0].Attraction.AttractionID, Name = group[0].Attraction.Name, NormalPrice = group[0].Attraction.NormalPrice, GroupPrice = group[0].Attraction.GroupPrice, CanBuyAtBooth = group[0].Attraction.CanBuyAtBooth, Address = group[0].Attraction.Address, AttractionTypeID = group[0].Attraction.AttractionTypeID, City = group[0].Attraction.City, Description = group[0].Attraction.Description, Latitude = group[0].Attraction.Latitude, Longitude = group[0].Attraction.Longitude, MinimumNumber = group[0].Attraction.MinimumNumber, Website = group[0].Attraction.Website });
                            // Opens the chat with the backend's attraction, whose Image was set
                            // just above.
                            await App.Current.MainPage.Navigation.PushAsync(new ChatScreen(groupID, group[0].Attraction));
                        }
                    }
                    else if (((ChatScreen)Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 1]).groupID != groupID)
                    {
                        // Same lookup as the branch above; the new chat is pushed over the one
                        // already open.
                        List<UserAttractionInterestWithoutAttraction> activities = await App.Database.GetGroupsAsync();
                        if (activities.Where(i => i.GroupID == groupID).Count() > 0)
                        {

                            List<Attraction> temp = await App.Database.GetAttractionAsync(activities.Where(i => i.GroupID == groupID).First().AttractionID);
                            List<AttractionImages> atImage = await App.Database.GetAttractionImage(temp[0].AttractionID);
                            temp[0].Image = atImage.FirstOrDefault()?.image;
                            await App.Current.MainPage.Navigation.PushAsync(new ChatScreen(groupID, temp[0]));

                        }
                        else
                        {

                            var group = await backendManager.getGroup(groupID);
                            if (group.Count == 0) return;

                            List<AttractionImages> images = await App.Database.GetAttractionImage(group[0].Attraction.AttractionID);
                            if (images.Count > 0)
                            {
                                group[0].Attraction.Image = images[0].image;
                            }
                            else
                            {
                                ObservableCollection<Attraction> thisAttraction = await backendManager.getAttraction("Attraction", Application.Current.Properties["UserID"].ToString(), group[0].Attraction.AttractionID.ToString());
                                await App.Database.SaveAttractionImageAsync(new AttractionImages() { attractionID = group[0].Attraction.AttractionID, image = thisAttraction[0].Image });
                                group[0].Attraction.Image = thisAttraction[0].Image;
                            }

                            await App.Database.SaveAttractionAsync(new Attraction() { AttractionID = group[0].Attraction.AttractionID, Name = group[0].Attraction.Name, NormalPrice = group[0].Attraction.NormalPrice, GroupPrice = group[0].Attraction.GroupPrice, CanBuyAtBooth = group[0].Attraction.CanBuyAtBooth, Address = group[0].Attraction.Address, AttractionTypeID = group[0].Attraction.AttractionTypeID, City = group[0].Attraction.City, Description = group[0].Attraction.Description, Latitude = group[0].Attraction.Latitude, Longitude = group[0].Attraction.Longitude, MinimumNumber = group[0].Attraction.MinimumNumber, Website = group[0].Attraction.Website });
                            await App.Current.MainPage.Navigation.PushAsync(new ChatScreen(groupID, group[0].Attraction));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only defers to the base class; no app state is saved or restored here.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override async void OnCreate(Bundle bundle)
        {
            // App.Init and the Azure, Forms and Essentials setup run before any LoadApplication
            // below, which constructs App and needs Forms already initialised.
            base.OnCreate(bundle);
            App.Init(this);
            Microsoft.WindowsAzure.MobileServices.CurrentPlatform.Init();
            // Forms flags only take effect when set before Forms.Init.
            Forms.SetFlags("FastRenderers_Experimental");
            Forms.Init(this, bundle);
            Xamarin.Essentials.Platform.Init(this, bundle);
            FirebaseApp.InitializeApp(this);
            IsPlayServicesAvailable();
            CreateNotificationChannel();
            Xamarin.FormsMaps.Init(this, bundle);
            FFImageLoading.Forms.Platform.CachedImageRenderer.Init(false);
            // Points the CurrentActivity plugin at this activity for plugins that need the current
            // Android activity.
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;
            // Every path that completes ends in one LoadApplication: App(null, null) for a normal
            // start, or App(groupID, attraction) to start on that group's chat.
            if (this.Intent.Extras != null)
            {
                if (this.Intent.Extras.GetString("groupid") != null)
                {
                    string groupID = this.Intent.Extras.GetString("groupid");

                    // Opens a BackupDB of its own on Chat.db3, the file App.Database uses, before
                    // the app is loaded.
                    BackupDB database = new BackupDB(DependencyService.Get<IDBLocator>().GetFileLocalPath("Chat.db3"));
                    // Looks the group up in this direct database connection, since App.Database is
                    // not available before the app is loaded.
                    List<UserAttractionInterestWithoutAttraction> presence = await database.GetGroupsAsync();
                    if (presence.Where(i => i.GroupID == groupID).Count() > 0)
                    {
                        List<Attraction> temp = await database.GetAttractionAsync(presence.Where(i => i.GroupID == groupID).First().AttractionID);
                        List<AttractionImages> images = await database.GetAttractionImage(temp[0].AttractionID);
                        temp[0].Image = images.FirstOrDefault()?.image;
                        LoadApplication(new App(groupID, temp[0]));
                    }
                    else
                    {
                        // Not in the local cache: asks the backend for the group, as OnNewIntent
                        // does.
                        var group = await backendManager.getGroup(groupID);
                        // A group the backend no longer returns starts the normal app.
                        if (group.Count == 0) { LoadApplication(new App(null, null)); return; }

                        List<AttractionImages> imagesList = await database.GetAttractionImage(group[0].Attraction.AttractionID);
                        if (imagesList.Count > 0)
                        {
                            group[0].Attraction.Image = imagesList[0].image;
                        }
                        else
                        {
                            // LoadApplication has not run yet: on a cold start there is no
                            // Application.Current, and the user id is sent empty.
                            ObservableCollection<Attraction> thisAttraction = await backendManager.getAttraction("Attraction", Application.Current?.Properties["UserID"].ToString() ?? "", group[0].Attraction.AttractionID.ToString());
                            // Caches the fetched image in Chat.db3 so a later start for this
                            // attraction finds it locally.
                            await database.SaveAttractionImageAsync(new AttractionImages() { attractionID = group[0].Attraction.AttractionID, image = thisAttraction[0].Image });
                            group[0].Attraction.Image = thisAttraction[0].Image;
                        }

                        // Stores a field-by-field copy of the attraction in the same database
                        // before the app starts on its chat.
                        await database.SaveAttractionAsync(new Attraction() { AttractionID = group[0].Attraction.AttractionID, Name = group[0].Attraction.Name, NormalPrice = group[0].Attraction.NormalPrice, GroupPrice = group[0].Attraction.GroupPrice, CanBuyAtBooth = group[0].Attraction.CanBuyAtBooth, Address = group[0].Attraction.Address, AttractionTypeID = group[0].Attraction.AttractionTypeID, City = group[0].Attraction.City, Description = group[0].Attraction.Description, Latitude = group[0].Attraction.Latitude, Longitude = group[0].Attraction.Longitude, MinimumNumber = group[0].Attraction.MinimumNumber, Website = group[0].Attraction.Website });

                        LoadApplication(new App(groupID, group[0].Attraction));
                    }
                }
                else LoadApplication(new App(null, null));
            }
            else LoadApplication(new App(null, null));
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // This override runs for every activity result, not only results from the Facebook
            // login.
            base.OnActivityResult(requestCode, resultCode, data);
            // Forwards results to the Facebook callback manager so the login flow reaches
            // OnSuccess, OnCancel or OnError. callbackManager is only set by AuthenticateFacebook,
            // so results arriving before a Facebook login has started are not forwarded.
            callbackManager?.OnActivityResult(requestCode, (int)resultCode, data);
        }

        public void OnCancel()
        {
            // Cancelling the Facebook dialog is reported as null, the same value a failed login
            // gives, so the page cannot tell the two apart.
            loginPage.LoggedInOnFacebook(null);
        }

        public void OnError(FacebookException error)
        {
            // A Facebook SDK error is reported as null in the same way; the exception itself is
            // not passed on.
            loginPage.LoggedInOnFacebook(null);
        }

        public async void OnSuccess(Java.Lang.Object result)
        {
            var loginResult = result as Xamarin.Facebook.Login.LoginResult;
            // Exchanges the Facebook access token for a backend user by posting it as access_token
            // in the login body; a failed exchange reports null, as a failed login.
            var token = loginResult.AccessToken.Token;
            var body = new Newtonsoft.Json.Linq.JObject
            {
                { "access_token", Newtonsoft.Json.Linq.JToken.FromObject(token) }
            };
            // This local user shadows the field, so a Facebook login never changes the field
            // AuthenticateGoogle sets.
            MobileServiceUser user;
            try
            {
                user = await BackendManager.DefaultManager.CurrentClient.LoginAsync(MobileServiceAuthenticationProvider.Facebook, body);
            }
            catch (Exception)
            {
                user = null;
            }
            // Reports to the page stored by AuthenticateFacebook once the backend call has
            // finished, whether it succeeded or not.
            loginPage.LoggedInOnFacebook(user);
        }

        public void AuthenticateFacebook(string authority, Login login)
        {
            // Makes a new callback manager for each login attempt, replacing any earlier one;
            // OnActivityResult forwards results to whichever is current.
            callbackManager = Xamarin.Facebook.CallbackManagerFactory.Create();
            this.loginPage = login;
            // Registers this activity as the callback before the login starts, so the outcome of
            // LogInWithReadPermissions reaches OnSuccess, OnCancel or OnError.
            Xamarin.Facebook.Login.LoginManager.Instance.RegisterCallback(callbackManager, this);
            // Asks only for the public_profile read permission; the resulting token is exchanged
            // in OnSuccess.
            Xamarin.Facebook.Login.LoginManager.Instance.LogInWithReadPermissions(this, new List<string> { "public_profile" });
        }


    }
}
