/*
 * Fetches the list of attraction types from the mobile backend through one shared client. The
 * static instance is built on first use of the class, and its constructor points a
 * MobileServiceClient at Constants.ApplicationURL. getAttractionTypes then calls the backend's
 * custom "AttractionType" API with an HTTP GET and deserializes the JSON reply into an observable
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using GroupDiscount.DataObjects;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using System.Collections.ObjectModel;

namespace GroupDiscount.DataManagers
{
    public class AttractionTypeManager
    {
        static AttractionTypeManager defaultInstance = new AttractionTypeManager();
        MobileServiceClient client;
        IMobileServiceTable<AttractionType> todoTable;

        const string offlineDbPath = @"localstore.db";
        public static AttractionTypeManager DefaultManager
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
            get { return todoTable is Microsoft.WindowsAzure.MobileServices.Sync.IMobileServiceSyncTable<AttractionType>; }
        }

        /// <summary>
        /// Private, so the static field holds the only instance and callers go through
        /// DefaultManager.
        /// </summary>
        AttractionTypeManager()
        {
            this.client = new MobileServiceClient(Constants.ApplicationURL);
        }

        public async Task<ObservableCollection<AttractionType>> getAttractionTypes(String tablename)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            // Sent as the "tablename" query parameter of the GET, so the backend receives the
            // value as a string.
            parameters.Add(new KeyValuePair<string, string>("tablename", tablename));
            return await this.client.InvokeApiAsync<ObservableCollection<AttractionType>>("AttractionType", HttpMethod.Get, parameters);
        }
    }
}
