/*
 * Holds a second shared Azure Mobile Apps client and fetches a group's chat messages through the
 * backend's "Chat" custom API. The client gets no user in this class, so it carries credentials
 * only if a caller sets them through CurrentClient. getGroupChat sends the group ID and message
 * count as query parameters and returns the deserialized messages.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using System.Net.Http;
using GroupDiscount.DataObjects;
using System.Collections.ObjectModel;
using GroupDiscount.DataManagers;

namespace GroupDiscount.DataManagers
{
    public class ChatManager
    {
        /// <summary>
        /// Created during type initialization; DefaultManager returns this one instance.
        /// </summary>
        static ChatManager defaultInstance = new ChatManager();
        MobileServiceClient client;
        IMobileServiceTable<ChatMessage> todoTable;
        const string offlineDbPath = @"localstore.db";

        private ChatManager()
        {
            // A separate client from BackendManager's, so setAccess on that manager does not
            // affect this one.
            this.client = new MobileServiceClient(Constants.ApplicationURL);
        }

        public static ChatManager DefaultManager
        {
            get
            {
                return defaultInstance;
            }
            private set
            {
                defaultInstance = value;
            }
        }

        public MobileServiceClient CurrentClient
        {
            get { return client; }
        }

        public bool IsOfflineEnabled
        {
            get { return todoTable is Microsoft.WindowsAzure.MobileServices.Sync.IMobileServiceSyncTable<Attraction>; }
        }

        /// <summary>
        /// The message count is sent as its decimal string alongside the group ID.
        /// </summary>
        public async Task<ObservableCollection<ChatMessage>> getGroupChat(String groupID, int messageNumbers)
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add(new KeyValuePair<string, string>("groupID", groupID));
            parameters.Add(new KeyValuePair<string, string>("messageNumbers", messageNumbers.ToString()));
            return await client.InvokeApiAsync<ObservableCollection<ChatMessage>>("Chat", HttpMethod.Get, parameters, CancellationToken.None);
        }
    }
}
