// Stand-in for the Azure Mobile Apps client (Microsoft.Azure.Mobile.Client, Microsoft.WindowsAzure.MobileServices):
// only the members the app calls, talking plain HTTP + JSON (Newtonsoft) to the app's backend stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.WindowsAzure.MobileServices
{
    public enum MobileServiceAuthenticationProvider { MicrosoftAccount, Google, Twitter, Facebook, WindowsAzureActiveDirectory }

    public class MobileServiceUser
    {
        public MobileServiceUser(string userId) { UserId = userId; }
        public virtual string UserId { get; set; }
        public virtual string MobileServiceAuthenticationToken { get; set; }
    }

    public class MobileServiceInvalidOperationException : InvalidOperationException
    {
        public MobileServiceInvalidOperationException(string message, HttpRequestMessage request, HttpResponseMessage response)
            : base(message) { Request = request; Response = response; }
        public HttpRequestMessage Request { get; }
        public HttpResponseMessage Response { get; }
    }

    /// <summary>Marks the server-maintained version of a table row (sent as "version" and as If-Match on update).</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class VersionAttribute : Attribute { }

    /// <summary>Platform set-up of the client. Nothing to set up on this platform, so Init is a no-op.</summary>
    public static class CurrentPlatform
    {
        public static void Init() { }
    }

    public class MobileServiceClient
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new SystemPropertyResolver() };
        readonly HttpClient http = new HttpClient();
        Push push;

        public MobileServiceClient(string mobileAppUri)
        {
            MobileAppUri = new Uri(mobileAppUri.TrimEnd('/') + "/");
        }

        public Uri MobileAppUri { get; }
        public MobileServiceUser CurrentUser { get; set; }
        /// <summary>Installation id kept for the lifetime of this client.</summary>
        public string InstallationId { get; } = Guid.NewGuid().ToString();

        public async Task<T> InvokeApiAsync<T>(string apiName, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default)
        {
            var response = await SendAsync(method, "api/" + apiName, parameters, null, cancellationToken).ConfigureAwait(false);
            string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(text)) return default;
            // Asked for a string: a JSON string answer gives its value, any other answer (plain text, object) its text.
            if (typeof(T) == typeof(string))
                return (T)(object)(ParseJson(text)?.Type is JTokenType.String or JTokenType.Date ? JsonConvert.DeserializeObject<string>(text, Settings) : text);
            return JsonConvert.DeserializeObject<T>(text, Settings);
        }

        public async Task<JToken> InvokeApiAsync(string apiName, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default)
        {
            var response = await SendAsync(method, "api/" + apiName, parameters, null, cancellationToken).ConfigureAwait(false);
            return await ReadJsonAsync(response).ConfigureAwait(false);
        }

        public IMobileServiceTable<T> GetTable<T>()
        {
            string name = typeof(T).GetTypeInfo().GetCustomAttribute<JsonContainerAttribute>()?.Title ?? typeof(T).Name;
            return new MobileServiceTable<T>(this, name);
        }

        /// <summary>Exchanges a provider's access token (e.g. {"access_token": ...}) for a backend user.</summary>
        public async Task<MobileServiceUser> LoginAsync(MobileServiceAuthenticationProvider provider, JObject token)
        {
            string name = provider == MobileServiceAuthenticationProvider.WindowsAzureActiveDirectory ? "aad" : provider.ToString().ToLowerInvariant();
            var response = await SendAsync(HttpMethod.Post, ".auth/login/" + name, null, token ?? new JObject(), CancellationToken.None).ConfigureAwait(false);
            return CurrentUser = ReadUser(await ReadJsonAsync(response).ConfigureAwait(false));
        }

        public async Task<MobileServiceUser> RefreshUserAsync()
        {
            if (CurrentUser?.MobileServiceAuthenticationToken == null)
                throw new InvalidOperationException("MobileServiceClient must be logged in before the user can be refreshed.");
            var response = await SendAsync(HttpMethod.Get, ".auth/refresh", null, null, CancellationToken.None).ConfigureAwait(false);
            var user = ReadUser(await ReadJsonAsync(response).ConfigureAwait(false));
            CurrentUser.UserId = user.UserId;
            CurrentUser.MobileServiceAuthenticationToken = user.MobileServiceAuthenticationToken;
            return CurrentUser;
        }

        public async Task LogoutAsync()
        {
            try { await SendAsync(HttpMethod.Post, ".auth/logout", null, null, CancellationToken.None).ConfigureAwait(false); }
            finally { CurrentUser = null; }
        }

        public Push GetPush() => push ?? (push = new Push(this));

        static MobileServiceUser ReadUser(JToken answer) =>
            new MobileServiceUser((string)answer?["user"]?["userId"]) { MobileServiceAuthenticationToken = (string)answer?["authenticationToken"] };

        static async Task<JToken> ReadJsonAsync(HttpResponseMessage response)
        {
            string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return string.IsNullOrWhiteSpace(text) ? null : ParseJson(text) ?? new JValue(text);
        }

        static JToken ParseJson(string text)
        {
            try { return JsonConvert.DeserializeObject<JToken>(text, Settings); }
            catch (JsonException) { return null; }
        }

        /// <summary>Sends one request to {base}/{path}?{parameters}; a non-success status throws.</summary>
        internal async Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, IDictionary<string, string> parameters, JToken body,
            CancellationToken cancellationToken, string ifMatch = null)
        {
            string query = parameters == null || parameters.Count == 0 ? ""
                : "?" + string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            var request = new HttpRequestMessage(method, new Uri(MobileAppUri, path + query));
            request.Headers.Add("ZUMO-API-VERSION", "2.0.0");
            if (CurrentUser?.MobileServiceAuthenticationToken != null)
                request.Headers.Add("X-ZUMO-AUTH", CurrentUser.MobileServiceAuthenticationToken);
            if (ifMatch != null)
                request.Headers.TryAddWithoutValidation("If-Match", "\"" + ifMatch + "\"");
            if (body != null)
                request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");

            var response = await http.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                string message = null;
                string text = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                try { var error = JToken.Parse(text); message = (string)(error["error"] ?? error["message"] ?? error["Message"]); }
                catch (Exception) { }
                if (string.IsNullOrEmpty(message))
                    message = $"The request could not be completed. ({response.ReasonPhrase})";
                throw new MobileServiceInvalidOperationException(message, request, response);
            }
            return response;
        }
    }

    public interface IMobileServiceTableQuery<T>
    {
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);
        Task<IEnumerable<T>> ToEnumerableAsync();
        Task<List<T>> ToListAsync();
    }

    public interface IMobileServiceTable<T> : IMobileServiceTableQuery<T>
    {
        string TableName { get; }
        Task InsertAsync(T instance);
        Task UpdateAsync(T instance);
    }

    /// <summary>
    /// Online table at {base}/tables/{name}: GET returns all rows (predicates are applied here, compiled from the
    /// expressions), POST inserts, PATCH /{id} updates; the server's answer is copied back into the instance.
    /// </summary>
    class MobileServiceTable<T> : IMobileServiceTable<T>
    {
        readonly MobileServiceClient client;
        readonly List<Func<T, bool>> filters;

        public MobileServiceTable(MobileServiceClient client, string name, List<Func<T, bool>> filters = null)
        {
            this.client = client; TableName = name; this.filters = filters ?? new List<Func<T, bool>>();
        }

        public string TableName { get; }

        /// <summary>
        /// The real client turns the expression into an OData $filter that the server evaluates and
        /// throws for expressions it cannot translate. Here any predicate is compiled and run, and
        /// this query object is left unchanged.
        /// </summary>
        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate) =>
            new MobileServiceTable<T>(client, TableName, new List<Func<T, bool>>(filters) { predicate.Compile() });

        public async Task<IEnumerable<T>> ToEnumerableAsync() => await ToListAsync().ConfigureAwait(false);

        /// <summary>
        /// The whole table comes back in one GET with no paging, and filtering happens only after
        /// that.
        /// </summary>
        public async Task<List<T>> ToListAsync()
        {
            var response = await client.SendAsync(HttpMethod.Get, "tables/" + TableName, null, null, CancellationToken.None).ConfigureAwait(false);
            var rows = JsonConvert.DeserializeObject<List<T>>(await response.Content.ReadAsStringAsync().ConfigureAwait(false), MobileServiceClient.Settings) ?? new List<T>();
            return rows.Where(r => filters.All(f => f(r))).ToList();
        }

        public Task InsertAsync(T instance)
        {
            var row = JObject.FromObject(instance, JsonSerializer.Create(MobileServiceClient.Settings));
            if (row["id"] != null && string.IsNullOrEmpty((string)row["id"])) row.Remove("id");
            return SendAsync(instance, HttpMethod.Post, "tables/" + TableName, row, null);
        }

        public Task UpdateAsync(T instance)
        {
            var row = JObject.FromObject(instance, JsonSerializer.Create(MobileServiceClient.Settings));
            string id = (string)row["id"];
            if (string.IsNullOrEmpty(id)) throw new ArgumentException("An item to update must have an id.", nameof(instance));
            return SendAsync(instance, new HttpMethod("PATCH"), "tables/" + TableName + "/" + Uri.EscapeDataString(id), row, (string)row["version"]);
        }

        async Task SendAsync(T instance, HttpMethod method, string path, JObject row, string version)
        {
            var response = await client.SendAsync(method, path, null, row, CancellationToken.None, version).ConfigureAwait(false);
            string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(text) && text.TrimStart().StartsWith("{"))
                JsonConvert.PopulateObject(text, instance, MobileServiceClient.Settings);
        }
    }

    /// <summary>Push registration: PUT {base}/push/installations/{InstallationId}.</summary>
    public class Push
    {
        readonly MobileServiceClient client;
        internal Push(MobileServiceClient client) { this.client = client; }

        public string InstallationId => client.InstallationId;

        public Task RegisterAsync(string channelUri) => RegisterAsync(channelUri, null);

        public async Task RegisterAsync(string channelUri, JObject templates)
        {
            var installation = new JObject
            {
                ["installationId"] = InstallationId,
                ["platform"] = "gcm",
                ["pushChannel"] = channelUri,
                ["templates"] = templates ?? new JObject()
            };
            await client.SendAsync(HttpMethod.Put, "push/installations/" + Uri.EscapeDataString(InstallationId), null, installation, CancellationToken.None).ConfigureAwait(false);
        }
    }

    /// <summary>Writes a [Version] member under the system name "version".</summary>
    class SystemPropertyResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            if (member.GetCustomAttribute<VersionAttribute>() != null) property.PropertyName = "version";
            return property;
        }
    }
}

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    /// <summary>Offline sync table: the app only tests for it (its tables are all online ones), so it is empty.</summary>
    public interface IMobileServiceSyncTable<T> { }
}
