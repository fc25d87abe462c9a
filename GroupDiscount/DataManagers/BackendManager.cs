/*
 * Wraps one shared Azure Mobile Apps client and calls the backend's custom APIs (Attraction, User,
 * UserAttractionInterest, Groups, AttractionType, Chat). Each data method packs its arguments into
 * a string query-parameter dictionary, invokes the API with the matching HTTP verb and returns the
 * deserialized response. setAccess gives the client a user and token. refreshToken then checks for
 * a ban, refreshes an expired token and stores the new values in Application.Current.Properties.
 * On a ban or a refresh failure it swaps the main page for Login. Many calls read "UserID" from
 * that same Properties store, so it must be set before they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;
using System.Net.Http;

using Microsoft.WindowsAzure.MobileServices;
using GroupDiscount.DataObjects;
using System.Collections.ObjectModel;
using System.Collections;
using GroupDiscount.Screens;
using Newtonsoft.Json;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Plugin.Connectivity;
using JWT;

namespace GroupDiscount.DataManagers
{
    /// <summary>
    /// Used as a process-wide singleton through DefaultManager, so every caller shares one client,
    /// one user and one reAuthenticating flag.
    /// </summary>
    public class BackendManager
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so credentials set by setAccess or
        /// RefreshUserAsync apply to every later request.
        /// </summary>
        MobileServiceClient client;
        /// <summary>
        /// True while a token refresh or a scheduled logout is in progress; refreshToken returns
        /// false immediately while it is set, so overlapping calls do not refresh or log out twice.
        /// </summary>
        private bool reAuthenticating = false;
        /// <summary>
        /// Must be assigned before either stack property below is read, otherwise they throw on
        /// null.
        /// </summary>
        public GDTabbedPage tabbedPage;
        /// <summary>
        /// Index 1 is the second tab and index 0 the first; reading either throws if the tabbed
        /// page has too few children.
        /// </summary>
        public IReadOnlyList<Page> ActiveSearchNavigationStack => tabbedPage.Children[1].Navigation.NavigationStack;
        public IReadOnlyList<Page> AttractionNavigationStack => tabbedPage.Children[0].Navigation.NavigationStack;

        /// <summary>
        /// Private, so the static field below holds the only instance created here.
        /// </summary>
        private BackendManager()
        {
            this.client = new MobileServiceClient(Constants.ApplicationURL);
        }

        /// <summary>
        /// Built during type initialization, so the client exists before any caller reaches
        /// DefaultManager.
        /// </summary>
        static BackendManager defaultInstance = new BackendManager();

        public static BackendManager DefaultManager
        {
            get
            {
                return defaultInstance;
            }
            // Private setter: the instance can only be replaced from inside this class.
            private set
            {
                defaultInstance = value;
            }
        }

        public MobileServiceClient CurrentClient
        {
            get { return client; }
        }

        // Sets the credentials for the MobileServiceClients
        public void setAccess(string userID, string token)
        {
            // Replaces the whole user object, then attaches the token to it so the client sends
            // that token on later requests.
            client.CurrentUser = new MobileServiceUser(userID);
            client.CurrentUser.MobileServiceAuthenticationToken = token;

        }

        // Validation of the access token
        public bool ValidateToken()
        {
            // Get access token JWT
            Dictionary<string, object> decodedJWT = new JWT.JwtDecoder(new JWT.Serializers.JsonNetSerializer(), new JWT.JwtBase64UrlEncoder()).DecodeToObject(Application.Current.Properties["AccessToken"].ToString(), String.Empty, false) as Dictionary<string, object>;
            // The payload comes from Properties["AccessToken"], decoded with signature checking
            // turned off, so only the claims are read. A missing key throws. "exp" is expiry
            // seconds since the Unix epoch, read back as a string.
            string expiry = JsonConvert.DeserializeObject<string>(decodedJWT["exp"].ToString());

            // Adds the exp seconds to the UTC Unix epoch; for example exp = 3600 gives one hour
            // after the epoch.
            System.DateTime expirationDate = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(Convert.ToDouble(expiry));

            // Both sides are UTC; a token exactly at its expiry instant still counts as valid.
            if (DateTime.UtcNow > expirationDate)
            {
                return false;
            }

            return true;
        }

        // Refreshing the access token
        public async Task<bool> refreshToken()
        {
            // Prevent calls from re-authenticating again
            if (reAuthenticating)
            {
                // Does not wait for the running refresh; callers simply see false for this
                // attempt.
                return false;
            }

            // Check if user is banned
            try
            {
                // Ban check: asks the User API for the stored user's row. Any exception here,
                // including a missing "UserID" key or a network error, is caught and ignored, and
                // the expiry check below still runs.
                IDictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add(new KeyValuePair<string, string>("userID", Application.Current.Properties["UserID"].ToString()));
                parameters.Add(new KeyValuePair<string, string>("tablename", "Users"));
                ObservableCollection<User> local = await client.InvokeApiAsync<ObservableCollection<User>>("User", HttpMethod.Get, parameters, CancellationToken.None);

                // An empty result counts as not banned; only the first returned user's Banned flag
                // is checked.
                if (local.Count > 0 && local[0].Banned)
                {
                    // The alert is shown on the top page of MainPage's navigation stack, so it
                    // appears over whatever screen is current.
                    await Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 1].DisplayAlert("You cannot use ValleTia!", "We are sorry to inform you that someone has reported you for unnaceptable behaviour and you are therefore banned from using ValleTia!. If you belive you are being treated unfairly, send us an email to support@discountapp.example.", "OK");

                    // Disconnect from Groups chat and votes
                    await App.ChatService.Disconnect();
                    // Both realtime services are disconnected before their tokens are removed and
                    // before the user is unauthenticated.
                    await App.VoteService.Disconnect();

                    App.ChatService.removeToken();
                    App.VoteService.removeToken();

                    // Deauthenticate user
                    await App.Authenticator.Unauthenticate();

                    // Delete local user info
                    Application.Current.Properties.Remove("UserID");
                    // Only the profile keys are removed here; AccessToken stays in Properties.
                    Application.Current.Properties.Remove("Name");
                    Application.Current.Properties.Remove("ProfileImage");
                    // Saved so the removals survive an app restart.
                    await Application.Current.SavePropertiesAsync();

                    // Replacing MainPage discards the current navigation and shows the login
                    // screen with the same bar colours as the failure path below.
                    Application.Current.MainPage = new NavigationPage(new Login(null, null))
                    {
                        BarTextColor = Color.FromRgb(47, 85, 151),
                        BarBackgroundColor = Color.FromRgb(31, 78, 121)
                    };

                    // False tells the caller not to continue with the request that needed the
                    // token.
                    return false;
                }
            }
            catch(Exception e)
            {
                
            }

            // Any exception in this block, including from RefreshUserAsync, jumps to the logout
            // catch below.
            try
            {
                // Checks whether Azure access token is expired
                Dictionary<string, object> decodedJWT = new JWT.JwtDecoder(new JWT.Serializers.JsonNetSerializer(), new JWT.JwtBase64UrlEncoder()).DecodeToObject(client.CurrentUser.MobileServiceAuthenticationToken, String.Empty, false) as Dictionary<string, object>;
                // Unlike ValidateToken, this reads the client's current token rather than the copy
                // in Properties.
                string expiry = JsonConvert.DeserializeObject<string>(decodedJWT["exp"].ToString());

                System.DateTime expirationDate = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(Convert.ToDouble(expiry));

                if (DateTime.UtcNow > expirationDate)
                {
                    // Set before the awaited refresh so that re-entrant calls during the await
                    // bail out; if the refresh throws, the catch keeps the flag true until the
                    // logout completes.
                    reAuthenticating = true;

                    // Get new Azure access token
                    await client.RefreshUserAsync();

                    // Update properties in phone
                    Application.Current.Properties["UserID"] = CurrentClient.CurrentUser.UserId;
                    // Persisting the new token keeps ValidateToken, which reads Properties, in
                    // step with the client.
                    Application.Current.Properties["AccessToken"] = CurrentClient.CurrentUser.MobileServiceAuthenticationToken;

                    // Save new properties
                    await Application.Current.SavePropertiesAsync();

                    // Cleared only on success; the exception path clears it inside the main-thread
                    // logout instead.
                    reAuthenticating = false;
                }

                // Refresh device token
                if(CrossConnectivity.Current.IsConnected)
                {
                    // Registers the user ID as a push tag for the stored installation. It is
                    // skipped when no "InstallationID" is stored, and a failure here is ignored
                    // without changing the true result.
                    try
                    {
                        if (Application.Current.Properties.ContainsKey("InstallationID"))
                        {
                            IDictionary<string, string> parameters = new Dictionary<string, string>();
                            parameters.Add(new KeyValuePair<string, string>("Id", Application.Current.Properties["InstallationID"].ToString()));
                            parameters.Add(new KeyValuePair<string, string>("tag", Application.Current.Properties["UserID"].ToString()));
                            await client.InvokeApiAsync("UpdateTags", HttpMethod.Post, parameters, CancellationToken.None);
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }

                // Returns true both after a refresh and when the token was still valid.
                return true;
            }
            catch (Exception e)
            {
                // Stays true until the queued main-thread logout finishes, blocking further
                // refresh attempts meanwhile.
                reAuthenticating = true;

                // If error in getting new token, log out
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Unlike the ban path, these removals are not saved with SavePropertiesAsync
                    // here.
                    Application.Current.Properties.Remove("UserID");
                    Application.Current.Properties.Remove("Name");
                    Application.Current.Properties.Remove("ProfileImage");

                    // UI changes must run on the main thread, hence BeginInvokeOnMainThread around
                    // this block.
                    Application.Current.MainPage = new NavigationPage(new Login(null, null))
                    {
                        BarTextColor = Color.FromRgb(47, 85, 151),
                        BarBackgroundColor = Color.FromRgb(31, 78, 121)
                    };

                    reAuthenticating = false;
                });
             
                // Returns before the queued logout has necessarily run.
                return false;
            }
        }

        // Azure Table: Attractions
        public async Task<ObservableCollection<AttractionWithoutImage>> getAllAttractions(String tablename, String userID)
        {
            // All attraction reads use the same "Attraction" GET endpoint; the set of parameters
            // sent selects listing, search, single item or filtering.
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("tablename", tablename));
            parameters.Add(new KeyValuePair<string, string>("userID", userID));
            return await client.InvokeApiAsync<ObservableCollection<AttractionWithoutImage>>("Attraction", HttpMethod.Get, parameters, CancellationToken.None);
        }

        public async Task<ObservableCollection<AttractionWithoutImage>> searchAttractions(String tablename, String userID, String searchTerm)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("tablename", tablename));
            parameters.Add(new KeyValuePair<string, string>("userID", userID));
            parameters.Add(new KeyValuePair<string, string>("searchTerm", searchTerm));
            // The "isSearch" flag marks this as a search request rather than a plain listing.
            parameters.Add(new KeyValuePair<string, string>("isSearch", "true"));
            return await client.InvokeApiAsync<ObservableCollection<AttractionWithoutImage>>("Attraction", HttpMethod.Get, parameters, CancellationToken.None);
        }

        /// <summary>
        /// Returns full Attraction objects, unlike the list methods' AttractionWithoutImage, still
        /// wrapped in a collection.
        /// </summary>
        public async Task<ObservableCollection<Attraction>> getAttraction(String tablename, String userID, String attractionID)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("tablename", tablename));
            parameters.Add(new KeyValuePair<string, string>("userID", userID));
            parameters.Add(new KeyValuePair<string, string>("attractionID", attractionID));
            return await client.InvokeApiAsync<ObservableCollection<Attraction>>("Attraction", HttpMethod.Get, parameters, CancellationToken.None);
        }

        public async Task<ObservableCollection<AttractionWithoutImage>> getFilteredAttractions(String tablename, String userID, List<int> filters)
        {
            // Joins the IDs into one comma-separated value, e.g. [2, 5, 7] becomes "2,5,7"; an
            // empty list gives an empty string.
            string newfilter = string.Join(",", filters);

            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("tablename", tablename));
            parameters.Add(new KeyValuePair<string, string>("userID", userID));
            parameters.Add(new KeyValuePair<string, string>("filters", newfilter));
            parameters.Add(new KeyValuePair<string, string>("isToFilter", "true"));
            parameters.Add(new KeyValuePair<string, string>("thisSucks", "true"));
            // Uses the overload without a cancellation token; the request is otherwise built like
            // the others.
            return await client.InvokeApiAsync<ObservableCollection<AttractionWithoutImage>>("Attraction", HttpMethod.Get, parameters);
        }


        // Azure Table UserAttractionInterest
        public async Task<DateTime> GetMinimumDate(string userID, string groupID)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("userID", userID));
            parameters.Add(new KeyValuePair<string, string>("groupID", groupID));
            parameters.Add(new KeyValuePair<string, string>("matched", "true"));
            // The response body is deserialized as a single DateTime.
            return await client.InvokeApiAsync<DateTime>("UserAttractionInterest", HttpMethod.Get, parameters, CancellationToken.None);
        }

        public async Task<ObservableCollection<UserAttractionInterest>> getGroup(string groupID)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("groupID", groupID));
            return await client.InvokeApiAsync<ObservableCollection<UserAttractionInterest>>("UserAttractionInterest", HttpMethod.Get, parameters, CancellationToken.None);
        }

        // Azure Table Users
        public async Task<string> getUserName(string userID)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("userID", userID));
            // Same "User" endpoint as the ban check, but without "tablename" and expecting a plain
            // string back.
            return await client.InvokeApiAsync<string>("User", HttpMethod.Get, parameters, CancellationToken.None);
        }

        public async Task<ObservableCollection<UserAttractionInterest>> getCurrentUserInterests(string matched)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            // Reads the stored "UserID"; throws if no user has been saved.
            parameters.Add(new KeyValuePair<string, string>("userID", Application.Current.Properties["UserID"].ToString()));
            parameters.Add(new KeyValuePair<string, string>("matched", matched));
            return await client.InvokeApiAsync<ObservableCollection<UserAttractionInterest>>("UserAttractionInterest", HttpMethod.Get, parameters, CancellationToken.None);
        }

        public async Task<bool> setUserInterest(string attractionID, string numberOfPeople, DateTime startDate, DateTime endDate)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("userID", Application.Current.Properties["UserID"].ToString()));
            parameters.Add(new KeyValuePair<string, string>("attractionID", attractionID));
            parameters.Add(new KeyValuePair<string, string>("numberOfPeople", numberOfPeople));
            // Dates are sent as yyyyMMdd, so any time-of-day part is dropped.
            parameters.Add(new KeyValuePair<string, string>("startDate", startDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("endDate", endDate.ToString("yyyyMMdd")));
            await client.InvokeApiAsync("UserAttractionInterest", HttpMethod.Post, parameters, CancellationToken.None);
            // Always returns true once the request completes; a failed request surfaces as an
            // exception, never as false.
            return true;
        }

        /// <summary>
        /// The old start and end dates identify the existing interest; the new values replace it.
        /// </summary>
        public async Task<bool> updateUserInterest(string attractionID, DateTime oldStartDate, DateTime oldEndDate, string newNumberOfPeople, DateTime newStartDate, DateTime newEndDate)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("userID", Application.Current.Properties["UserID"].ToString()));
            parameters.Add(new KeyValuePair<string, string>("attractionID", attractionID));
            parameters.Add(new KeyValuePair<string, string>("oldStartDate", oldStartDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("oldEndDate", oldEndDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("newNumberOfPeople", newNumberOfPeople));
            parameters.Add(new KeyValuePair<string, string>("newStartDate", newStartDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("newEndDate", newEndDate.ToString("yyyyMMdd")));
            await client.InvokeApiAsync("UserAttractionInterest", HttpMethod.Put, parameters, CancellationToken.None);

            return true;
        }

        /// <summary>
        /// Same update as updateUserInterest, with the group ID added to the request.
        /// </summary>
        public async Task<bool> updateUserInterestWithGroup(string attractionID, DateTime oldStartDate, DateTime oldEndDate, string newNumberOfPeople, DateTime newStartDate, DateTime newEndDate, string groupID)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("userID", Application.Current.Properties["UserID"].ToString()));
            parameters.Add(new KeyValuePair<string, string>("attractionID", attractionID));
            parameters.Add(new KeyValuePair<string, string>("oldStartDate", oldStartDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("oldEndDate", oldEndDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("newNumberOfPeople", newNumberOfPeople));
            parameters.Add(new KeyValuePair<string, string>("newStartDate", newStartDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("newEndDate", newEndDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("groupID", groupID));
            await client.InvokeApiAsync("UserAttractionInterest", HttpMethod.Put, parameters, CancellationToken.None);

            return true;
        }

        /// <summary>
        /// Deletes the interest identified by user, attraction and date range.
        /// </summary>
        public async Task<bool> removeUserInterest(string attractionID, DateTime startDate, DateTime endDate)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();

            parameters.Add(new KeyValuePair<string, string>("userID", Application.Current.Properties["UserID"].ToString()));
            parameters.Add(new KeyValuePair<string, string>("attractionID", attractionID));
            parameters.Add(new KeyValuePair<string, string>("startDate", startDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("endDate", endDate.ToString("yyyyMMdd")));
            await client.InvokeApiAsync("UserAttractionInterest", HttpMethod.Delete, parameters, CancellationToken.None);
            return true;

        }

        /// <summary>
        /// Like removeUserInterest but also sends the group ID.
        /// </summary>
        public async Task<bool> removeUserFromGroup(string attractionID, DateTime startDate, DateTime endDate, string groupID)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();

            parameters.Add(new KeyValuePair<string, string>("userID", Application.Current.Properties["UserID"].ToString()));
            parameters.Add(new KeyValuePair<string, string>("attractionID", attractionID));
            parameters.Add(new KeyValuePair<string, string>("startDate", startDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("endDate", endDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("groupID", groupID));
            await client.InvokeApiAsync("UserAttractionInterest", HttpMethod.Delete, parameters, CancellationToken.None);

            return true;
        }

        // Azure Tables Group
        public async Task<List<DateTime>> GetGroupDatesInfo(string groupid)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();

            parameters.Add(new KeyValuePair<string, string>("groupID", groupid));
            // "column" asks the Groups API for the ProposedDate values only, returned as a list of
            // dates.
            parameters.Add(new KeyValuePair<string, string>("column", "ProposedDate"));

            return await client.InvokeApiAsync<List<DateTime>>("Groups", HttpMethod.Get, parameters, CancellationToken.None);
        }

        /// <summary>
        /// messageNumbers is sent as its decimal string.
        /// </summary>
        public async Task<Group> GetGroupInfo(string groupid, int messageNumbers)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();

            parameters.Add(new KeyValuePair<string, string>("groupID", groupid));
            parameters.Add(new KeyValuePair<string, string>("messageNumbers", messageNumbers.ToString()));

            return await client.InvokeApiAsync<Group>("Groups", HttpMethod.Get, parameters, CancellationToken.None);
        }


        // Azure Table AttractionType
        public async Task<ObservableCollection<AttractionType>> getAttractionTypes(String tablename)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("tablename", tablename));
            // The only call here whose single parameter is the table name.
            return await client.InvokeApiAsync<ObservableCollection<AttractionType>>("AttractionType", HttpMethod.Get, parameters, CancellationToken.None);
        }

        // Azure Table: Chat
        public async Task<ObservableCollection<ChatMessage>> getGroupChat(String groupID, int messageNumbers)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("groupID", groupID));
            parameters.Add(new KeyValuePair<string, string>("messageNumbers", messageNumbers.ToString()));
            // Sends the same request as ChatManager.getGroupChat, but through this manager's
            // authenticated client.
            return await client.InvokeApiAsync<ObservableCollection<ChatMessage>>("Chat", HttpMethod.Get, parameters, CancellationToken.None);
        }
    }
}
