/*
 * Client for the backend's UserAttractionInterest and User custom APIs, through one
 * MobileServiceClient pointed at Constants.ApplicationURL. Each method builds a dictionary of
 * query parameters and makes one InvokeApiAsync call: GET to read, POST to add, PUT to change and
 * DELETE to remove. It then returns the deserialized result. Methods that act for the current user
 * read the id from Application.Current.Properties["UserID"], so that key must exist before they
 * run or the lookup throws. Dates are sent as yyyyMMdd strings, and a failed call surfaces as an
 * exception, so the write methods return true only when the call completed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Net.Http;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Xamarin.Forms;
using System;

namespace GroupDiscount
{
    public class UserAttractionInterestManager
    {
        static UserAttractionInterestManager defaultInstance = new UserAttractionInterestManager();
        MobileServiceClient client;
        IMobileServiceTable<UserAttractionInterest> todoTable;
        const string offlineDbPath = @"localstore.db";

        UserAttractionInterestManager()
        {
            this.client = new MobileServiceClient(Constants.ApplicationURL);
        }

        public static UserAttractionInterestManager DefaultManager
        {
            get { return defaultInstance; }
            private set { defaultInstance = value; }
        }

        public MobileServiceClient CurrentClient
        {
            get { return client; }
        }

        public bool IsOfflineEnabled
        {
            get { return todoTable is IMobileServiceSyncTable<UserAttractionInterest>; }
        }

        /// <summary>
        /// Queries the UserAttractionInterest API for this user and group, with matched fixed to
        /// "true". The reply is deserialized directly into a DateTime, so a body that cannot be
        /// read as a date makes the call throw.
        /// </summary>
        public async Task<DateTime> GetMinimumDate(string userID, string groupID)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("userID", userID));
            parameters.Add(new KeyValuePair<string, string>("groupID", groupID));
            parameters.Add(new KeyValuePair<string, string>("matched", "true"));
            DateTime day = await client.InvokeApiAsync<DateTime>("UserAttractionInterest", HttpMethod.Get, parameters, System.Threading.CancellationToken.None);
            return day;
        }

        /// <summary>
        /// Uses the same endpoint keyed only by groupID and returns the interest records the server
        /// lists for that group as an ObservableCollection ready for binding.
        /// </summary>
        public async Task<ObservableCollection<UserAttractionInterest>> getGroup(string groupID)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("groupID", groupID));
            ObservableCollection<UserAttractionInterest> answers = await client.InvokeApiAsync<ObservableCollection<UserAttractionInterest>>("UserAttractionInterest", HttpMethod.Get, parameters, System.Threading.CancellationToken.None);
            return answers;
        }

        /// <summary>
        /// Uses the separate User API, and the server's reply is returned as a plain string.
        /// </summary>
        public async Task<string> getUserName(string userID)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("userID", userID));
            string answer = await client.InvokeApiAsync<string>("User", HttpMethod.Get, parameters, System.Threading.CancellationToken.None);
            return answer;
        }

        /// <summary>
        /// matched is passed through as text, so the caller picks the filter value, such as the
        /// "true" that GetMinimumDate sends.
        /// </summary>
        public async Task<ObservableCollection<UserAttractionInterest>> getCurrentUserInterests(string matched)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("userID", Xamarin.Forms.Application.Current.Properties["UserID"].ToString()));
            parameters.Add(new KeyValuePair<string, string>("matched", matched));
            ObservableCollection<UserAttractionInterest> answers = await client.InvokeApiAsync<ObservableCollection<UserAttractionInterest>>("UserAttractionInterest", HttpMethod.Get, parameters, System.Threading.CancellationToken.None);
            return answers;
        }

        /// <summary>
        /// numberOfPeople arrives as a string and is sent unchanged. Both dates are reduced to
        /// eight digits, year, month and day, so two DateTimes on the same day but at different
        /// hours send the same value.
        /// </summary>
        public async Task<bool> setUserInterest(string attractionID, string numberOfPeople, DateTime startDate, DateTime endDate)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("userID", Xamarin.Forms.Application.Current.Properties["UserID"].ToString()));
            parameters.Add(new KeyValuePair<string, string>("attractionID", attractionID));
            parameters.Add(new KeyValuePair<string, string>("numberOfPeople", numberOfPeople));
            parameters.Add(new KeyValuePair<string, string>("startDate", startDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("endDate", endDate.ToString("yyyyMMdd")));
            // The response object is not used; reaching the next line means the POST completed
            // without an exception.
            object answers = await client.InvokeApiAsync("UserAttractionInterest", HttpMethod.Post, parameters, System.Threading.CancellationToken.None);
            return true;
        }

        /// <summary>
        /// Sends the old date range together with the new count and new range in one PUT, and all
        /// four dates are trimmed to yyyyMMdd.
        /// </summary>
        public async Task<bool> updateUserInterest(string attractionID, DateTime oldStartDate, DateTime oldEndDate, string newNumberOfPeople, DateTime newStartDate, DateTime newEndDate)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("userID", Xamarin.Forms.Application.Current.Properties["UserID"].ToString()));
            parameters.Add(new KeyValuePair<string, string>("attractionID", attractionID));
            parameters.Add(new KeyValuePair<string, string>("oldStartDate", oldStartDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("oldEndDate", oldEndDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("newNumberOfPeople", newNumberOfPeople));
            parameters.Add(new KeyValuePair<string, string>("newStartDate", newStartDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("newEndDate", newEndDate.ToString("yyyyMMdd")));
            object answers = await client.InvokeApiAsync("UserAttractionInterest", HttpMethod.Put, parameters, System.Threading.CancellationToken.None);
            return true;
        }

        /// <summary>
        /// The date range is sent at day precision, in the same form that setUserInterest uses when
        /// it posts an interest.
        /// </summary>
        public async Task<bool> removeUserInterest(string attractionID, DateTime startDate, DateTime endDate)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("userID", Xamarin.Forms.Application.Current.Properties["UserID"].ToString()));
            parameters.Add(new KeyValuePair<string, string>("attractionID", attractionID));
            parameters.Add(new KeyValuePair<string, string>("startDate", startDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("endDate", endDate.ToString("yyyyMMdd")));
            object answers = await client.InvokeApiAsync("UserAttractionInterest", HttpMethod.Delete, parameters, System.Threading.CancellationToken.None);
            return true;
        }

        /// <summary>
        /// Same DELETE as removeUserInterest, plus a groupID parameter; both use the same endpoint
        /// and verb, so the extra parameter is the only thing that tells the two requests apart.
        /// </summary>
        public async Task<bool> removeUserFromGroup(string attractionID, DateTime startDate, DateTime endDate, string groupID)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("userID", Xamarin.Forms.Application.Current.Properties["UserID"].ToString()));
            parameters.Add(new KeyValuePair<string, string>("attractionID", attractionID));
            parameters.Add(new KeyValuePair<string, string>("startDate", startDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("endDate", endDate.ToString("yyyyMMdd")));
            parameters.Add(new KeyValuePair<string, string>("groupID", groupID));
            object answers = await client.InvokeApiAsync("UserAttractionInterest", HttpMethod.Delete, parameters, System.Threading.CancellationToken.None);
            return true;
        }
    }
}
