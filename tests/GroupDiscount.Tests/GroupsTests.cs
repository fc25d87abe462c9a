/*
 * Tests that drive the Groups tab, which lists the user's searches and groups, against the
 * in-process backend store. Each test seeds searches through Search under the store's lock, then
 * SignInWith launches the phone, signs alice in and waits for the expected number of cards. Cards
 * reads the list's activeSearchSummary items, and Cached reads the phone's local BackupDB
 * synchronously to check what was kept for offline use. AbbeyGroup makes a matched two-member
 * group, whose card carries a chat icon and shows 100%.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GroupDiscount.Backend;
using GroupDiscount.Screens;
using GroupDiscount.Stubs;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace GroupDiscount.Tests
{
    /// <summary>The Groups tab (ActiveSearches): the user's searches and groups.</summary>
    [Collection("Phone")]
    public class GroupsTests
    {
        const int Tower = 1, Eye = 2, Tussauds = 3, Abbey = 4;   // minimum numbers 4, 6, 5, 3

        /// <summary>
        /// Dates fall in the next calendar year, so every month and day used here lies in the
        /// future; for example, D(3, 3) is 3 March of next year.
        /// </summary>
        static DateTime D(int month, int day) => new DateTime(DateTime.Today.Year + 1, month, day);

        static Interest Search(string user, int attraction, int people, DateTime from, DateTime to)
        {
            lock (BackendHost.Store) return BackendHost.Store.AddInterest(user, attraction, people, from, to);
        }

        /// <summary>alice (party 1) and bob (party 2) make a group for Westminster Abbey (minimum 3).</summary>
        static string AbbeyGroup()
        {
            Search("google|alice", Abbey, 1, D(6, 21), D(6, 23));
            TestPhone.AddUser("bob", "Bob");
            // alice's 1 and bob's 2 reach the Abbey's minimum of 3. alice's card shows her own
            // dates, 21 to 23 June, not bob's.
            lock (BackendHost.Store) return BackendHost.Store.TryMatch(Search("google|bob", Abbey, 2, D(6, 20), D(6, 25))).GroupID.ToString();
        }

        static List<activeSearchSummary> Cards =>
            ((IEnumerable)TestPhone.Page.FindByName<ListView>("activeSearchesView").ItemsSource)?.Cast<activeSearchSummary>().ToList() ?? new List<activeSearchSummary>();

        /// <summary>
        /// Blocks on the database task with .Result.
        /// </summary>
        static T Cached<T>(Func<BackupDB, System.Threading.Tasks.Task<T>> read) => read(App.Database).Result;

        /// <summary>Starts the phone with the searches set up by <paramref name="setUp"/> and signs alice in.</summary>
        static void SignInWith(Action setUp, int cards)
        {
            TestPhone.Launch();
            setUp();
            TestPhone.SignIn("alice", "Alice");
            // Waiting for the exact card count makes sure the list has loaded before the test goes
            // on.
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ActiveSearches && Cards.Count == cards), Screen.Show());
        }

        /// <summary>
        /// Waits only for the list to become visible, for checks where the card count itself is
        /// under test.
        /// </summary>
        static void WaitForList() =>
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ActiveSearches page
                && page.FindByName<ListView>("activeSearchesView").IsVisible), Screen.Show());

        [Fact]
        public void List_shows_each_search_as_a_card_and_caches_it()
        {
            SignInWith(() => { Search("google|alice", Tower, 2, D(3, 3), D(3, 5)); AbbeyGroup(); }, 2);

            string screen = Screen.Show();
            // 2 people against the Tower's minimum of 4 gives 50%.
            Assert.Contains("Tower of London | 3rd March to 5th March | 50%", screen);
            // The matched Abbey card carries the chat icon resource and shows 100%.
            Assert.Contains("Westminster Abbey | GroupDiscount.Resources.chat_icon.png | 21st June to 23rd June | 100%", screen);
            Assert.DoesNotContain("not in any group", screen);
            Assert.Null(Cards.Single(c => c.name == "Tower of London").chatIcon);
            Assert.All(Cards, c => Assert.NotNull(c.image));
            Assert.All(Cards, c => Assert.Single(c.Chart.Entries));
            // Both searches and their attractions are cached locally after loading.
            Assert.Equal(new[] { Tower, Abbey }, Cached(db => db.GetGroupsAsync()).Select(g => g.AttractionID).OrderBy(a => a));
            Assert.Single(Cached(db => db.GetAttractionAsync(Abbey)));
            Assert.Single(Cached(db => db.GetAttractionImage(Tower)));
        }

        [Fact]
        public void List_with_no_searches_says_so_until_a_group_shows()
        {
            SignInWith(() => { }, 0);
            Assert.Contains("You are not in any group!", Screen.Show());

            // A group forms; its notification opens the chat, and back on the tabs the list is loaded again.
            string groupID = AbbeyGroup();
            // The push is for the group formed after sign-in; opening its notification goes
            // straight to the chat.
            Screen.Push(groupID, "Bob: hello");
            Screen.OpenNotification();
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ChatScreen), Screen.Show());
            Screen.Back();
            // Coming back from the chat reloads the list, which now holds the new card.
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ActiveSearches && Cards.Count == 1), Screen.Show());
            Assert.DoesNotContain("not in any group", Screen.Show());
        }

        [Fact]
        public void A_search_registered_on_the_Attractions_tab_shows_when_the_Groups_tab_is_shown()
        {
            SignInWith(() => { }, 0);
            Screen.Tab("Attractions");
            Assert.True(TestPhone.WaitFor(() => Screen.Show().Contains("Tower of London")), Screen.Show());
            Screen.Tap("Tower of London");
            Screen.Tap("RegisterButton");
            Screen.SetDate("StartDate", D(3, 3));
            Screen.SetDate("EndDate", D(3, 5));
            Screen.Pick("NumberOfPeople", "2");
            Screen.Tap("ConfirmButton");
            // Waits for the backend to hold the new search before switching tabs.
            Assert.True(TestPhone.WaitFor(() => BackendHost.Store.Interests.Count == 1), Screen.Show());

            Screen.Tab("Groups");

            Assert.True(TestPhone.WaitFor(() => Cards.Count == 1), Screen.Show());
            Assert.Contains("Tower of London | 3rd March to 5th March | 50%", Screen.Show());
        }

        [Fact]
        public void List_comes_from_the_cache_offline_or_when_the_server_fails_part_way()
        {
            SignInWith(() => Search("google|alice", Tower, 2, D(3, 3), D(3, 5)), 1);

            // On the next start the server sends the list with a new search, then fails to give its attraction.
            Search("google|alice", Eye, 2, D(4, 1), D(4, 2));
            // activeSearches is the private list received from the server, read by reflection.
            var fromServer = typeof(ActiveSearches).GetField("activeSearches", BindingFlags.NonPublic | BindingFlags.Instance);
            // freshPhone: false keeps the local cache from the first sign-in.
            lock (BackendHost.Store) TestPhone.Launch(freshPhone: false);
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ActiveSearches page && ((ICollection)fromServer.GetValue(page)).Count == 2), Screen.Show());
            // With Eye's attraction gone, fetching it fails part way, and the list shows only the
            // cached Tower card.
            lock (BackendHost.Store) BackendHost.Store.Attractions.RemoveAll(a => a.AttractionID == Eye);
            WaitForList();
            Assert.Equal(new[] { "Tower of London" }, Cards.Select(c => c.name));

            // A cached search whose attraction was never cached is left out.
            App.Database.SaveGroupAsync(new DataObjects.UserAttractionInterestWithoutAttraction { UserID = "google|alice", AttractionID = Eye, StartDate = D(4, 1), EndDate = D(4, 2) }).Wait();
            Screen.SetNetwork(false);
            TestPhone.Launch(freshPhone: false);
            WaitForList();
            Assert.Equal(new[] { "Tower of London" }, Cards.Select(c => c.name));
            Assert.Contains("Tower of London | 3rd March to 5th March | 50%", Screen.Show());
        }

        [Fact]
        public void Tapping_an_unmatched_search_shows_its_details_with_Update_and_Remove_only_online()
        {
            SignInWith(() => Search("google|alice", Tower, 2, D(3, 3), D(3, 5)), 1);

            Screen.Tap("Tower of London");
            string screen = Screen.Show();
            Assert.Contains("Single: £29.9   |   Group: £24.5", screen);
            Assert.Contains("Historic castle on the Thames", screen);
            Assert.Contains("Minimum persons required for group price: 4", screen);
            // Online, both buttons are enabled.
            Assert.DoesNotContain("Update Details\" (disabled)", screen);
            Assert.DoesNotContain("Remove Interest\" (disabled)", screen);
            Assert.Equal("Tower Hill", GetMap((ActiveSearches)TestPhone.Page).Pins.Single().Address);
            // Opening the details shows at least one ad.
            Assert.True(Phone.AdsShown > 0);

            // Tapping AttractionInfo closes the details, so the card can be tapped again once
            // offline.
            Screen.Tap("AttractionInfo");
            Screen.SetNetwork(false);
            Screen.Tap("Tower of London");
            screen = Screen.Show();
            Assert.Contains("Update Details\" (disabled)", screen);
            Assert.Contains("Remove Interest\" (disabled)", screen);
        }

        static Xamarin.Forms.Maps.Map GetMap(ActiveSearches page) =>
            (Xamarin.Forms.Maps.Map)typeof(ActiveSearches).GetField("AddressMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);

        [Fact]
        public void Update_changes_the_search_and_reloads_the_list()
        {
            SignInWith(() => Search("google|alice", Tower, 2, D(3, 3), D(3, 5)), 1);

            Screen.Tap("Tower of London");
            Screen.Tap("Update");
            string form = Screen.Show();
            Assert.Contains("NumberOfPeople \"2\" items: 0, 1, 2, 3, 4", form);
            Assert.Contains($"StartDate \"{D(3, 3):yyyy-MM-dd}\"", form);
            Assert.Contains($"EndDate \"{D(3, 5):yyyy-MM-dd}\"", form);

            Screen.Pick("NumberOfPeople", "3");
            Screen.SetDate("StartDate", D(3, 10));
            Screen.SetDate("EndDate", D(3, 12));
            Screen.Tap("ConfirmButton");

            // The card's dates change and its progress moves to 3 of 4, which gives 75%.
            Assert.True(TestPhone.WaitFor(() => Cards.Count == 1 && Cards[0].dates == "10th March to 12th March"), Screen.Show());
            Assert.Equal("75%", Cards[0].Progress);
            var search = BackendHost.Store.Interests.Single(i => i.UserID == "google|alice");
            Assert.Equal((3, D(3, 10), D(3, 12)), (search.OurNumberOfPeople, search.StartDate, search.EndDate));
        }

        [Fact]
        public void Remove_withdraws_the_search_and_reloads_the_list()
        {
            SignInWith(() => Search("google|alice", Tower, 2, D(3, 3), D(3, 5)), 1);

            Screen.Tap("Tower of London");
            Screen.Tap("Remove");

            Assert.True(TestPhone.WaitFor(() => Screen.Show().Contains("You are not in any group!")), Screen.Show());
            Assert.Empty(Cards);
            Assert.Empty(BackendHost.Store.Interests);
        }

        [Fact]
        public void Tapping_a_matched_card_opens_its_chat()
        {
            string groupID = null;
            SignInWith(() => groupID = AbbeyGroup(), 1);

            Screen.Tap("Westminster Abbey");

            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is ChatScreen), Screen.Show());
            Assert.Equal(groupID, ((ChatScreen)TestPhone.Page).groupID);
        }

        [Fact]
        public void Progress_shows_the_percentage_in_its_colour_band()
        {
            SignInWith(() =>
            {
                // Tussauds needs 5 people, so 1, 2, 3 and 4 give 20, 40, 60 and 80%. Eye needs 6,
                // so 5 gives 83% and 1 gives 17%.
                Search("google|alice", Tussauds, 1, D(1, 1), D(1, 2));   // 20%
                Search("google|alice", Tussauds, 2, D(2, 1), D(2, 2));   // 40%
                Search("google|alice", Tussauds, 3, D(3, 1), D(3, 2));   // 60%
                Search("google|alice", Tussauds, 4, D(4, 1), D(4, 2));   // 80%
                Search("google|alice", Eye, 5, D(5, 1), D(5, 2));        // 83%
                Search("google|alice", Eye, 1, D(7, 1), D(7, 2));        // 17%
                AbbeyGroup();                                            // 100%
            }, 7);

            // Each card yields its percentage and the colour of its single chart entry.
            var bands = Cards.Select(c => (c.Progress, c.Chart.Entries.Single().Color)).ToList();
            // 17% and 20% share the lowest band colour, and 100% has its own green, separate from
            // the 83% band.
            Assert.Equal(new[]
            {
                ("20%", SKColor.Parse("#e50000")), ("40%", SKColor.Parse("#e59400")), ("60%", SKColor.Parse("#f2c97f")),
                ("80%", SKColor.Parse("#ffff00")), ("83%", SKColor.Parse("#00ff00")), ("17%", SKColor.Parse("#e50000")),
                ("100%", SKColor.Parse("#00e500")),
            }, bands);
            // Every chart is scaled to a maximum of 100.
            Assert.All(Cards, c => Assert.Equal(100, c.Chart.MaxValue));
        }

        [Fact]
        public void Dates_show_ordinal_days_and_month_names()
        {
            // These dates cover the ordinal endings: 1st, 2nd, 3rd, 11th, 12th, 13th, 21st, 22nd,
            // 23rd, 30th and 31st.
            SignInWith(() =>
            {
                Search("google|alice", Tower, 1, D(1, 1), D(1, 2));
                Search("google|alice", Tower, 1, D(2, 3), D(2, 11));
                Search("google|alice", Tower, 1, D(5, 12), D(5, 13));
                Search("google|alice", Tower, 1, D(8, 21), D(8, 22));
                Search("google|alice", Tower, 1, D(10, 23), D(10, 31));
                // This range runs from November into December, so each end shows its own month
                // name.
                Search("google|alice", Tower, 1, D(11, 30), D(12, 4));
            }, 6);

            Assert.Equal(new[]
            {
                "1st January to 2nd January", "3rd February to 11th February", "12th May to 13th May",
                "21st August to 22nd August", "23rd October to 31st October", "30th November to 4th December",
            }, Cards.Select(c => c.dates));
        }
    }
}
