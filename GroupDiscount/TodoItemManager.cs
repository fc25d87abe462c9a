using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Xamarin.Forms;
using static System.Net.Mime.MediaTypeNames;
using static Xamarin.Forms.Internals.Profile;

namespace GroupDiscount
{
    /// <summary>
    /// TodoItemManager is an abstracted Singleton Service that provides TodoItems
    /// from Azure.
    /// </summary>
    public class TodoItemManager
    {
        static TodoItemManager defaultInstance = new TodoItemManager();
        MobileServiceClient client;
        IMobileServiceTable<TodoItem> todoTable;

        const string offlineDbPath = @"localstore.db";

        TodoItemManager()
        {
            this.client = new MobileServiceClient(Constants.ApplicationURL);
            this.todoTable = client.GetTable<TodoItem>();
        }

        public static TodoItemManager DefaultManager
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
            // True only when the table object also implements IMobileServiceSyncTable; the
            // constructor obtains it through GetTable.
            get { return todoTable is IMobileServiceSyncTable<TodoItem>; }
        }

        public async Task<string> getTitle()
        {
            IDictionary<string, string> parameters = null;
            // Calls the "Values" API with GET and no query parameters, and returns the response
            // deserialized as a string.
            string jsonStrings = await this.client.InvokeApiAsync<string>("Values", HttpMethod.Get, parameters, System.Threading.CancellationToken.None);
            return jsonStrings;
        }
        public async Task<ObservableCollection<TodoItem>> GetTodoItemsAsync(bool syncItems = false)
        {
            try
            {
                // The Done filter is part of the table query, so the mobile client library
                // translates it into the request instead of filtering after download.
                IEnumerable<TodoItem> items = await todoTable
                    .Where(todoItem => !todoItem.Done)
                    .ToEnumerableAsync();

                return new ObservableCollection<TodoItem>(items);
            }
            catch (MobileServiceInvalidOperationException msioe)
            {

            }
            catch (System.Exception e)
            {

            }


            // Reached only when the query throws, so callers get null, not an empty collection, on
            // any failure.
            return null;
        }

        public async Task SaveTaskAsync(TodoItem item)
        {
            // A null Id leads to an insert; any other Id, even an empty string, sends an update.
            if (item.Id == null)
            {
                await todoTable.InsertAsync(item);
            }
            else
            {
                await todoTable.UpdateAsync(item);
            }
        }


    }
}
