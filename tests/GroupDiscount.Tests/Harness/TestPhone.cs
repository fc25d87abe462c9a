using System;
using System.IO;
using System.Reflection;
using Android.App;
using GroupDiscount.Backend;
using GroupDiscount.DataManagers;
using GroupDiscount.Screens;
using GroupDiscount.Services;
using GroupDiscount.Stubs;
using Microsoft.AspNet.SignalR.Client;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GroupDiscount.Tests
{
    [CollectionDefinition("Phone")]
    public class PhoneCollection { }

    /// <summary>
    /// One phone and one backend for the whole run: the backend starts in-process on a free port and
    /// Constants.ApplicationURL points at it before anything touches BackendManager. Each Launch starts from a
    /// clean phone (new app folder, no saved properties, empty cache) and a freshly seeded backend.
    /// </summary>
    public static class TestPhone
    {
        public static readonly string BackendUrl;

        static TestPhone()
        {
            BackendUrl = BackendHost.Start();
            Constants.ApplicationURL = BackendUrl;
        }

        public static Page Page => Screen.Page;

        public static Activity Launch(string groupid = null, bool freshPhone = true)
        {
            if (freshPhone)
                Reset();
            return Screen.Start(groupid, typeof(GroupDiscount.Droid.MainActivity));
        }

        /// <summary>Brings the phone and the backend back to their first state.</summary>
        public static void Reset()
        {
            // The app's static services outlive a test in this process, not on a phone: stop them and drop the
            // handlers of the previous test's pages, as a new process would.
            foreach (var service in new object[] { ChatServices.DefaultChatService, VoteServices.DefaultVoteService })
            {
                ((HubConnection)service.GetType().GetField("_connection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service)).Stop();
                foreach (var field in service.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType))
                        field.SetValue(service, null);
            }
            BackendHost.Reset();
            BackendHost.TokenLifetime = TimeSpan.FromHours(1);
            DeviceState.Reset();
            Phone.Reset();
            string home = Path.Combine(Path.GetTempPath(), "gd-phone-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            typeof(App).GetField("database", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            BackendManager.DefaultManager.CurrentClient.CurrentUser = null;
            BackendManager.DefaultManager.tabbedPage = null;
            Application.Current = null;
        }

        public static bool WaitFor(Func<bool> condition, int ms = 15000) => Screen.WaitFor(condition, ms);

        public static T Find<T>(string name) where T : class => Screen.Find<T>(name);

        /// <summary>A user the backend already knows, with a profile picture.</summary>
        public static string AddUser(string googleAccount, string name)
        {
            string userID = "google|" + googleAccount;
            BackendHost.Store.Users.Add(new Backend.User { UserID = userID, Name = name, ImageName = userID + ".png" });
            BackendHost.Store.Images[userID + ".png"] = Png;
            return userID;
        }

        public static bool OnTabs => Application.Current?.MainPage is NavigationPage nav && nav.RootPage is GDTabbedPage;

        /// <summary>Signs a known user in with Google (adding the user first) and waits for the tabs.</summary>
        public static string SignIn(string googleAccount, string name = null)
        {
            string userID = AddUser(googleAccount, name ?? googleAccount);
            Phone.GoogleAccount = googleAccount;
            Screen.Tap("googleSignIn");
            Assert.True(WaitFor(() => OnTabs), Screen.Show());
            Screen.RunUntilIdle();
            return userID;
        }

        /// <summary>A small valid PNG (2x2, opaque).</summary>
        public static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAFklEQVR4nGP8z8DAwMDAxMDAwMDAAAANHQEDasKb6QAAAABJRU5ErkJggg==");
    }
}
