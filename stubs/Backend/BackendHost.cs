// Stand-in for the app's backend service host (App Service authentication and its JWTs included):
// starts the routes of Api and Hubs on 127.0.0.1, in-process for tests or from Program.Main, which may give it
// a data folder that keeps the store and the token signing key between runs.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace GroupDiscount.Backend
{
    public static class BackendHost
    {
        static WebApplication app;
        static byte[] secret = RandomNumberGenerator.GetBytes(32);
        public static Store Store { get; private set; } = Store.Load();
        /// <summary>Where the store and the token key are kept between runs (Program's --data); null: the seed
        /// data, in memory only.</summary>
        public static string DataFolder { get; set; }
        static string StoreFile => Path.Combine(DataFolder, "store.json");
        public static TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);

        /// <summary>Starts the server (port 0 = a free one) and returns its real base URL.</summary>
        public static string Start(string url = "http://127.0.0.1:0")
        {
            if (app != null) return Url;
            if (DataFolder != null) Open();
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            app = builder.Build();
            Api.Map(app);
            Hubs.Open();
            app.Lifetime.ApplicationStopping.Register(Hubs.CloseAll);
            app.StartAsync().GetAwaiter().GetResult();
            return Url;
        }

        static string Url => app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();

        internal static void WaitForShutdown() => app.WaitForShutdown();

        // Takes the token key and the store an earlier run kept (the first run keeps its new key), and restarts
        // the expiry of the proposals still open.
        static void Open()
        {
            Directory.CreateDirectory(DataFolder);
            var keyFile = Path.Combine(DataFolder, "token.key");
            if (File.Exists(keyFile)) secret = File.ReadAllBytes(keyFile);
            else File.WriteAllBytes(keyFile, secret);
            if (File.Exists(StoreFile)) Store = Store.Read(StoreFile);
            foreach (var g in Store.Groups.Where(g => g.ProposalText != null)) Hubs.Watch(Store, g);
        }

        /// <summary>Keeps the store in the data folder, when there is one (after each change and at the stop).</summary>
        public static void Save()
        {
            if (DataFolder == null) return;
            lock (Store)
            {
                File.WriteAllBytes(StoreFile + ".new", JsonSerializer.SerializeToUtf8Bytes(Store, Store.FileJson));
                File.Move(StoreFile + ".new", StoreFile, overwrite: true);
            }
        }

        public static void Stop()
        {
            Save();
            if (app == null) return;
            app.StopAsync().GetAwaiter().GetResult();
            app.DisposeAsync().AsTask().GetAwaiter().GetResult();
            app = null;
        }

        /// <summary>Puts the store back to the seed data and empties the hubs' rooms.</summary>
        public static void Reset()
        {
            lock (Store) Store.Clear();
            Store = Store.Load();
            Hubs.ClearRooms();
        }

        static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        static byte[] UnB64(string s) => Convert.FromBase64String(s.Replace('-', '+').Replace('_', '/').PadRight(s.Length + (4 - s.Length % 4) % 4, '='));

        public static string IssueToken(string userId)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var body = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." +
                       B64(JsonSerializer.SerializeToUtf8Bytes(new { sub = userId, iat = now, exp = now + (long)TokenLifetime.TotalSeconds }));
            return body + "." + B64(HMACSHA256.HashData(secret, Encoding.ASCII.GetBytes(body)));
        }

        /// <summary>The token's user id when it is signed by this server (and not expired, unless allowExpired); else null.</summary>
        public static string CheckToken(string token, bool allowExpired = false)
        {
            try
            {
                var parts = token?.Split('.');
                if (parts == null || parts.Length != 3) return null;
                var sig = HMACSHA256.HashData(secret, Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]));
                if (!CryptographicOperations.FixedTimeEquals(sig, UnB64(parts[2]))) return null;
                var claims = JsonDocument.Parse(UnB64(parts[1])).RootElement;
                if (!allowExpired && DateTimeOffset.UtcNow.ToUnixTimeSeconds() > claims.GetProperty("exp").GetInt64()) return null;
                return claims.GetProperty("sub").GetString();
            }
            catch (FormatException) { return null; }
            catch (JsonException) { return null; }
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = "http://127.0.0.1:5123";
            for (int i = 0; i < args.Length; i++)
                if (args[i].StartsWith("--urls=")) url = args[i].Substring(7);
                else if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
                else if (args[i] == "--data" && i + 1 < args.Length) BackendHost.DataFolder = args[++i];
            Console.WriteLine("Backend listening on " + BackendHost.Start(url));
            BackendHost.WaitForShutdown();   // Ctrl+C or SIGTERM
            BackendHost.Stop();
        }
    }
}
