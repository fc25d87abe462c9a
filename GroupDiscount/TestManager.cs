/*
 * Wraps one Azure Mobile Apps client pointed at Constants.ApplicationURL and exposes queries
 * against the custom "Attraction" API. Each query method builds a dictionary of string parameters
 * and issues a GET, deserializing the response into an observable collection. Callers reach the
 * shared instance through DefaultManager, because the constructor is private. The methods differ
 * only in which key and flag parameters they send.
 */
using GroupDiscount.DataObjects;
using Microsoft.WindowsAzure.MobileServices;
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace GroupDiscount
{
    public class TestManager
    {
        MobileServiceClient client;

        /// <summary>
        /// Created when the class is first used, so every caller shares this instance and its
        /// client.
        /// </summary>
        static TestManager defaultInstance = new TestManager();
        private TestManager()
        {
            client = new MobileServiceClient(Constants.ApplicationURL);
        }

        public static TestManager DefaultManager
        {
            get { return defaultInstance; }
            private set
            {
                defaultInstance = value;
            }
        }

        public MobileServiceClient CurrentClient
        {
            get { return client; }
        }

        public async Task<ObservableCollection<AttractionWithoutImage>> getAllAttractions(string tablename, string userID)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("tablename", tablename);
            parameters.Add("userID", userID);
            // Only tablename and userID are sent here, and the response is read as
            // AttractionWithoutImage items.
            return await client.InvokeApiAsync<ObservableCollection<AttractionWithoutImage>>("Attraction", System.Net.Http.HttpMethod.Get, parameters);
        }

        public async Task<ObservableCollection<AttractionWithoutImage>> searchAttractions(string tablename, string userID, string searchTerm)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("tablename", tablename);
            parameters.Add("userID", userID);
            parameters.Add("searchTerm", searchTerm);
            // The flag is passed as the literal string "true" because every parameter value must
            // be a string.
            parameters.Add("isSearch", "true");

            return await client.InvokeApiAsync<ObservableCollection<AttractionWithoutImage>>("Attraction", System.Net.Http.HttpMethod.Get, parameters);
        }

        public async Task<ObservableCollection<Attraction>> getAttraction(string tablename, string userID, string attractionID)
        {
            var parameters = new Dictionary<string, string>();
            parameters.Add("tablename", tablename);
            parameters.Add("userID", userID);
            parameters.Add("attractionID", attractionID);

            // Unlike the other calls, this deserializes full Attraction objects, and still into a
            // collection even though one attractionID is given.
            return await client.InvokeApiAsync<ObservableCollection<Attraction>>("Attraction", System.Net.Http.HttpMethod.Get, parameters);
        }

        public async Task<ObservableCollection<AttractionWithoutImage>> getFilteredAttractions(string tablename, string userID, List<int> filters)
        {
            // Filters are joined with commas, so [3, 7, 12] becomes "3,7,12" and an empty list
            // becomes an empty string.
            string strFilters = string.Join(",", filters);
            var parameters = new Dictionary<string, string>();
            parameters.Add("tablename", tablename);
            parameters.Add("userID", userID);
            parameters.Add("filters", strFilters);
            parameters.Add("isToFilter", "true");
            parameters.Add("thisSucks", "true");

            // None of these methods catch exceptions, so any failure from InvokeApiAsync reaches
            // the caller.
            return await client.InvokeApiAsync<ObservableCollection<AttractionWithoutImage>>("Attraction", System.Net.Http.HttpMethod.Get, parameters);
        }
    }
}
