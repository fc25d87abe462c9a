/*
 * Process-wide singleton that holds one MobileServiceClient built from Constants.ApplicationURL
 * and reads per-group dates through the "Groups" custom API. Both query methods send an HTTP GET
 * with a groupID and a column name. They differ only in which column they request and in the type
 * the response is deserialized into: a list of dates for ProposedDate, and a single date for
 * AgreedDate.
 */
using GroupDiscount.DataObjects;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using System.Net.Http;
using System.Threading;

namespace GroupDiscount.DataManagers
{
    public class GroupsManager
    {
        /// <summary>
        /// Created when the class is first used; because the constructor is private, this is the
        /// only instance.
        /// </summary>
        static GroupsManager defaultInstance = new GroupsManager();

        public static GroupsManager DefaultManager
        {
            get { return defaultInstance; }
            private set { defaultInstance = value; }
        }
        MobileServiceClient client;

        IMobileServiceTable<GroupsManager> todoTable;

        const string offlineDbPath = @"localstore.db";

        private GroupsManager()
        {
            this.client = new MobileServiceClient(Constants.ApplicationURL);
        }

        public MobileServiceClient CurrentClient
        {
            get { return client; }
        }

        public bool IsOfflineEnabled
        {
            get { return todoTable is Microsoft.WindowsAzure.MobileServices.Sync.IMobileServiceSyncTable<Attraction>; }
        }

        public async Task<List<DateTime>> GetGroupDatesInfo(string groupid)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("groupID", groupid));
            parameters.Add(new KeyValuePair<string, string>("column", "ProposedDate"));
            // CancellationToken.None is passed, so callers have no way to cancel the request once
            // it starts.
            return (await this.client.InvokeApiAsync<List<DateTime>>("Groups", HttpMethod.Get, parameters, CancellationToken.None));
        }

        public async Task<DateTime> GetAgreedDate(string groupid)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("groupID", groupid));
            parameters.Add(new KeyValuePair<string, string>("column", "AgreedDate"));
            // The same endpoint and groupID as GetGroupDatesInfo, but the column is AgreedDate and
            // the response is read as one DateTime.
            return (await this.client.InvokeApiAsync<DateTime>("Groups", HttpMethod.Get, parameters, CancellationToken.None));
        }
    }
}
