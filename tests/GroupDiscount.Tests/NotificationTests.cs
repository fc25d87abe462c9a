/*
 * Exercises push messages on the simulated phone: which pushes post notifications, how tapping one
 * opens the right group chat, and how push registration reaches the backend. Groups are made
 * straight in the backend store by matching two overlapping interests, without going through the
 * app. Chats are opened from three states: the app running with no cache entry, the app running
 * with the group cached, and a cold start after the process ended. Removing the attraction from
 * the server between steps forces the app to rely on its own cache. ColdStartFromNotification and
 * ForgetAttractionImages set up those states and are shared by several tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GroupDiscount.Backend;
using GroupDiscount.DataManagers;
using GroupDiscount.Dependency_Interfaces;
using GroupDiscount.Screens;
using GroupDiscount.Stubs;
using Xamarin.Forms;
using Xunit;

namespace GroupDiscount.Tests
{
    /// <summary>Push messages, their notifications, opening a chat from one, push registration.</summary>
    [Collection("Phone")]
    public class NotificationTests
    {
        const int Abbey = 4, SeaLife = 6;   // minimum numbers 3 and 2

        /// <summary>
        /// Dates fall in next year, so the interest windows are always in the future.
        /// </summary>
        static DateTime D(int month, int day) => new DateTime(DateTime.Today.Year + 1, month, day);

        /// <summary>alice and bob register overlapping interests whose parties reach the minimum: a group.</summary>
        static string Group(int attraction, int alicePeople, int bobPeople)
        {
            // Some tests call Group twice, and the check keeps bob from being added to the store a
            // second time.
            if (BackendHost.Store.User("google|bob") == null) TestPhone.AddUser("bob", "Bob");
            // The two interests and the match are made as one step with respect to any other code
            // that locks the store.
            lock (BackendHost.Store)
            {
                BackendHost.Store.AddInterest("google|alice", attraction, alicePeople, D(6, 20), D(6, 25));
                // The windows overlap on days 21 to 23. For the abbey, 1 plus 2 people reaches its
                // minimum of 3; for the aquarium, 1 plus 1 reaches 2. The match made from bob's
                // interest gives the new group's id.
                return BackendHost.Store.TryMatch(BackendHost.Store.AddInterest("google|bob", attraction, bobPeople, D(6, 21), D(6, 23))).GroupID.ToString();
            }
        }

        /// <summary>
        /// True only while the page on screen is the chat of that very group.
        /// </summary>
        static bool ChatOf(string groupID) => TestPhone.Page is ChatScreen chat && chat.groupID == groupID;

        /// <summary>
        /// An unchanged count shows that tapping a notification pushed no extra page.
        /// </summary>
        static int Stack => Application.Current.MainPage.Navigation.NavigationStack.Count;

        [Fact]
        public void A_push_posts_a_notification_unless_its_chat_is_open_or_it_is_empty()
        {
            TestPhone.Launch();
            TestPhone.SignIn("alice", "Alice");
            string abbey = Group(Abbey, 1, 2), seaLife = Group(SeaLife, 1, 1);

            // While the tabs are showing, a push posts a notification that carries its group in
            // the intent's groupid extra.
            Screen.Push(abbey, "Bob: hello");
            var notification = Assert.Single(Phone.Notifications);
            Assert.Equal("Bob: hello", notification.Text);
            Assert.Equal(abbey, notification.Intent.Extras.GetString("groupid"));

            // An empty push adds no notification, so the list still holds only the first one.
            Screen.Push(abbey, "");
            Assert.Single(Phone.Notifications);

            Screen.OpenNotification();
            Assert.True(TestPhone.WaitFor(() => ChatOf(abbey)), Screen.Show());
            Screen.Push(abbey, "Bob: you are here");
            // Opening the notification left the list empty, and a push for the chat already on
            // screen adds none.
            Assert.Empty(Phone.Notifications);
            Screen.Push(seaLife, "Bob: and here?");
            Assert.Equal(seaLife, Assert.Single(Phone.Notifications).Intent.Extras.GetString("groupid"));
        }

        [Fact]
        public void Tapping_a_notification_while_the_app_runs_opens_its_chat()
        {
            TestPhone.Launch();
            TestPhone.SignIn("alice", "Alice");
            string abbey = Group(Abbey, 1, 2);

            // Not cached yet: the group comes from the server and its attraction is then cached.
            Screen.Push(abbey, "Bob: hello");
            Screen.OpenNotification();
            Assert.True(TestPhone.WaitFor(() => ChatOf(abbey)), Screen.Show());
            // Opening the chat from the server's reply left one cached attraction for the abbey.
            Assert.Single(App.Database.GetAttractionAsync(Abbey).Result);

            // The chat is already open (from the groups list) when the notification is tapped: nothing happens.
            Screen.Back();
            // The wait covers both the groups list on screen and the group reaching the phone's
            // cache.
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ActiveSearches && App.Database.GetGroupsAsync().Result.Any(g => g.GroupID == abbey)), Screen.Show());
            Screen.Push(abbey, "Bob: again");
            Screen.Tap("Westminster Abbey");
            Assert.True(TestPhone.WaitFor(() => ChatOf(abbey)), Screen.Show());
            var chat = TestPhone.Page;
            int stack = Stack;
            Screen.OpenNotification();
            Assert.Same(chat, TestPhone.Page);
            Assert.Equal(stack, Stack);

            // Cached: the server no longer knows the attraction, the chat opens from the phone's cache.
            Screen.Back();
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ActiveSearches), Screen.Show());
            // With the attraction gone from the server, the next opening can only succeed from the
            // cache.
            lock (BackendHost.Store) BackendHost.Store.Attractions.RemoveAll(a => a.AttractionID == Abbey);
            Screen.Push(abbey, "Bob: once more");
            Screen.OpenNotification();
            Assert.True(TestPhone.WaitFor(() => ChatOf(abbey)), Screen.Show());
        }

        [Fact]
        public void Tapping_a_notification_after_the_app_was_closed_starts_it_on_that_chat()
        {
            TestPhone.Launch();
            TestPhone.SignIn("alice", "Alice");
            string abbey = Group(Abbey, 1, 2);

            // Not cached: the app's process ends, the push posts a notification, its tap starts MainActivity.
            ColdStartFromNotification(abbey);
            var tabs = (GDTabbedPage)((NavigationPage)Application.Current.MainPage).RootPage;
            // The cold start builds the tabs under the chat, with the attraction menu as the
            // selected tab.
            Assert.IsType<AttractionMenu>(tabs.CurrentPage);
            Assert.Single(App.Database.GetAttractionAsync(Abbey).Result);

            // Cached by the groups list of a plain start: the next cold start opens the chat from the cache.
            TestPhone.Launch(freshPhone: false);
            Assert.True(TestPhone.WaitFor(() => App.Database.GetGroupsAsync().Result.Any(g => g.GroupID == abbey)), Screen.Show());
            lock (BackendHost.Store) BackendHost.Store.Attractions.RemoveAll(a => a.AttractionID == Abbey);
            ColdStartFromNotification(abbey);
        }

        /// <summary>
        /// Stands in for an ended process and a tap on the resulting notification: the app pauses,
        /// loses its Application and signed-in user, a push arrives, and MainActivity starts with
        /// the notification's group id.
        /// </summary>
        static void ColdStartFromNotification(string groupID)
        {
            Screen.Pause();
            Application.Current = null;
            BackendManager.DefaultManager.CurrentClient.CurrentUser = null;
            Screen.Push(groupID, "Bob: hello");
            // The newest notification is the one just posted for this group.
            TestPhone.Launch(Phone.Notifications.Last().Intent.Extras.GetString("groupid"), freshPhone: false);
            Assert.True(TestPhone.WaitFor(() => ChatOf(groupID)), Screen.Show());
        }

        [Fact]
        public void Tapping_the_newest_notification_opens_its_group_after_a_push_for_another_one()
        {
            TestPhone.Launch();
            TestPhone.SignIn("alice", "Alice");
            string abbey = Group(Abbey, 1, 2), seaLife = Group(SeaLife, 1, 1);

            Screen.Push(seaLife, "Bob: fish at ten");
            Screen.Push(abbey, "Bob: hello");
            // Two notifications exist, and opening must follow the newest, the abbey's, not the
            // earlier aquarium push.
            Screen.OpenNotification();

            Assert.True(TestPhone.WaitFor(() => ChatOf(abbey)), Screen.Show());
        }

        [Fact]
        public void A_notification_for_a_cached_group_whose_image_was_never_saved_opens_its_chat()
        {
            TestPhone.Launch();
            // The groups exist before sign-in, so the first groups list already finds both.
            string abbey = Group(Abbey, 1, 2), seaLife = Group(SeaLife, 1, 1);
            TestPhone.SignIn("alice", "Alice");
            Screen.Tab("Groups");
            // Both groups must be cached before images are removed, or the cached-group case would
            // not be reached.
            Assert.True(TestPhone.WaitFor(() => App.Database.GetGroupsAsync().Result.Count == 2), Screen.Show());

            // While another group's chat is open.
            Screen.Tap("SEA LIFE London Aquarium");
            Assert.True(TestPhone.WaitFor(() => ChatOf(seaLife)), Screen.Show());
            ForgetAttractionImages();
            Screen.Push(abbey, "Bob: hello");
            Screen.OpenNotification();
            Assert.True(TestPhone.WaitFor(() => ChatOf(abbey)), Screen.Show());

            // From the groups list.
            Screen.Back();
            Screen.Back();
            // RunUntilIdle runs only once the groups list is on screen, letting pending work
            // finish before the images are removed.
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ActiveSearches) && Screen.RunUntilIdle(), Screen.Show());
            ForgetAttractionImages();
            Screen.Push(abbey, "Bob: again");
            Screen.OpenNotification();
            Assert.True(TestPhone.WaitFor(() => ChatOf(abbey)), Screen.Show());

            // After the app was closed.
            ForgetAttractionImages();
            ColdStartFromNotification(abbey);
        }

        // The phone's cache keeps its groups and attractions but holds no attraction image.
        static void ForgetAttractionImages()
        {
            // Opens the app's own cache file directly; the using declaration closes it when the
            // method returns.
            using var cache = new SQLite.SQLiteConnection(Path.Combine(Screen.AppFolder, "Chat.db3"));
            cache.DeleteAll<DataObjects.AttractionImages>();
        }

        [Fact]
        public void Push_registration_stores_the_installation_tagged_with_the_new_user()
        {
            TestPhone.Launch();
            // The push token is set before sign-in, so the registration made during profile
            // creation carries it.
            Phone.RefreshPushToken("token-of-carols-phone");
            string photo = Path.Combine(Screen.AppFolder, "carol.png");
            File.WriteAllBytes(photo, TestPhone.Png);
            DeviceState.Gallery.Add(photo);
            Phone.GoogleAccount = "carol";

            Screen.Tap("googleSignIn");
            Assert.True(TestPhone.WaitFor(() => Screen.Show().Contains("createProfile")), Screen.Show());
            Screen.Tap("profileImage");
            Screen.Type("nickNameBox", "Carol");
            Screen.Tap("dataprotection");
            Screen.Tap("termsandconditions");
            Screen.Tap("createProfile");

            // The wait ends only when an installation carries tags, that is, once it is tied to
            // the new user.
            Assert.True(TestPhone.WaitFor(() => BackendHost.Store.Installations.Values.Any(i => i["tags"] != null)), Screen.Show());
            // Single requires exactly one installation, so tagging must update the phone's
            // installation rather than add a second.
            var installation = BackendHost.Store.Installations.Values.Single();
            Assert.Equal("token-of-carols-phone", (string)installation["pushChannel"]);
            Assert.Equal("gcm", (string)installation["platform"]);
            // The message template carries the messageParam placeholder that a push fills in.
            Assert.Contains("$(messageParam)", (string)installation["templates"]["genericMessage"]["body"]);
            Assert.Equal("google|carol", (string)installation["tags"][0]);
            // The installation id the backend stored matches the one the app saved in its
            // properties.
            Assert.Equal((string)installation["installationId"], Application.Current.Properties["InstallationID"]);
        }

        [Fact]
        public void CalculateTextWidth_measures_text_in_scale_independent_pixels()
        {
            TestPhone.Launch();
            var measure = DependencyService.Get<CalculateTextWidth>();

            double hi = measure.GetTextWidth("Hi"), hello = measure.GetTextWidth("Hello, group!");

            // Loose ranges accept any plausible measuring unit while excluding zero and very large
            // values; the ordering check requires longer text to measure wider.
            Assert.InRange(hi, 5, 40);
            Assert.InRange(hello, 40, 160);
            Assert.True(hello > hi);
        }
    }
}
