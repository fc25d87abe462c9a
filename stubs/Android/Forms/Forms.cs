// Stands in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android: Init sets up Xamarin.Forms headless on
// the stand-in phone (platform services on the main loop, a ticker that does not animate, system resources,
// Application.Properties kept in a file in the app's folder, the display, the phone idiom).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using GroupDiscount.Stubs;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }
        public static Context Context { get; private set; }
        public static string[] Flags { get; private set; } = new string[0];

        public static void SetFlags(params string[] flags) => Flags = flags;

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Directory.CreateDirectory(Screen.AppFolder);
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile());
            Dialogs.Subscribe();
            IsInitialized = true;
        }
    }

    class HeadlessPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();

        public bool IsInvokeRequired => !MainLoop.IsMainThread;
        /// <summary>
        /// The theme is always Light in this stub, unlike the Android platform, which reports the
        /// phone's own light or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
        public Ticker CreateTicker() => new HeadlessTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => GetHash(input);
        /// <summary>
        /// Any name gives Color.Default in this stub, unlike the Android platform, which looks the
        /// name up among Android's own colors.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();
        public void OpenUriAction(Uri uri) { lock (Phone.OpenedUris) Phone.OpenedUris.Add(uri.ToString()); }
        public void QuitApplication() => (Forms.Context as Android.App.Activity)?.Finish();
        /// <summary>
        /// Every view measures 100 by 40 in this stub, whatever the constraints, unlike the Android
        /// platform, which measures the view's native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

        // Android's text sizes in scaled pixels.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Caption => 12, NamedSize.Body => 16, NamedSize.Subtitle => 16, NamedSize.Title => 24,
            NamedSize.Header => 96, _ => 14,
        };

        // The callback runs on the main loop after each interval while it returns true (and the app runs).
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            int generation = MainLoop.Generation;
            Timer timer = null;
            timer = new Timer(_ => MainLoop.Post(() =>
            {
                if (generation == MainLoop.Generation && callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }
    }

    // No display refreshes here: animations jump to their end.
    class HeadlessTicker : Ticker
    {
        public override bool SystemEnabled => false;
        protected override void EnableTimer() { }
        protected override void DisableTimer() { }
    }

    // A 1080x1920 phone at density 3.
    class HeadlessDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary is empty in this stub, unlike the Android platform, which fills it with
        /// the device styles behind Device.Styles.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // Application.Properties in the app's folder, serialized as the Android platform does.
    class PropertiesFile : IDeserializer
    {
        static string PathName => Path.Combine(Screen.AppFolder, "PropertyStore.forms");
        static DataContractSerializer Serializer => new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            IDictionary<string, object> properties = null;
            if (File.Exists(PathName))
                using (var stream = File.OpenRead(PathName))
                    properties = (IDictionary<string, object>)Serializer.ReadObject(stream);
            return Task.FromResult(properties ?? new Dictionary<string, object>());
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using (var stream = File.Create(PathName))
                Serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }

    // Files for cached downloads, under the app's folder.
    class AppStore : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(Screen.AppFolder, path);
        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
