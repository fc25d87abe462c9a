/*
 * Drives the Attractions tab through the phone harness as a signed-in user and checks both what
 * the screen shows and what the backend store holds. The helpers read private fields of the
 * current AttractionMenu by reflection, so they work only while that page is TestPhone.Page. Every
 * test except the offline one starts with OpenTab. The offline test signs in by itself so it can
 * drop the network before the tab opens. ShowsTiles and the WaitFor checks poll, because loading,
 * searching and filtering finish after the tap or keystroke that starts them has returned.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using FFImageLoading.Forms;
using GroupDiscount.Backend;
using GroupDiscount.Custom_Renderers;
using GroupDiscount.Stubs;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace GroupDiscount.Tests
{
    /// <summary>The Attractions tab (AttractionMenu): browse, search, filter, details, register interest, offline.</summary>
    [Collection("Phone")]
    public class AttractionsTests
    {
        /// <summary>
        /// Tile labels in the order the grid shows them with nothing filtered; ShowsTiles compares
        /// in order, so this order matters.
        /// </summary>
        static readonly string[] All = { "Tower of London", "London Eye", "Madame Tussauds London", "Westminster Abbey", "ZSL London Zoo", "SEA LIFE London Aquarium" };
        /// <summary>
        /// Must match the row order of the Filters list, because TapFilter turns a type into a row
        /// index with Array.IndexOf; a name not listed here gives -1.
        /// </summary>
        static readonly string[] Types = { "Historic Sites", "Sightseeing", "Museums & Exhibitions", "Zoos & Aquariums" };

        /// <summary>
        /// Reads a private instance field of the page. The cast throws if another page is current,
        /// and a misspelled field name makes GetField return null, so the call throws.
        /// </summary>
        static T View<T>(string name) => (T)typeof(AttractionMenu).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue((AttractionMenu)TestPhone.Page);

        /// <summary>
        /// Only AbsoluteLayout children of the attractionItems grid count as tiles; any other
        /// children of the grid are ignored.
        /// </summary>
        static AbsoluteLayout[] Tiles => View<Grid>("attractionItems").Children.OfType<AbsoluteLayout>().ToArray();

        /// <summary>
        /// Becomes true once the attraction scroll view is visible and the tile labels equal names
        /// in the same order. Each tile must hold exactly one Label, or Single throws. With no
        /// names it waits for an empty grid.
        /// </summary>
        static bool ShowsTiles(params string[] names) => TestPhone.WaitFor(() =>
            View<ScrollView>("AttractionView").IsVisible && Tiles.Select(t => t.Children.OfType<Label>().Single().Text).SequenceEqual(names));

        static void OpenTab()
        {
            TestPhone.Launch();
            TestPhone.SignIn("alice");
            Screen.Tab("Attractions");
            // All six tiles must show before any step, so later checks start from the unfiltered
            // list.
            Assert.True(ShowsTiles(All), Screen.Show());
        }

        // The filter panel and its Apply button lie over their shadow copies, which Screen.Tap would find first.
        static void TapFilter(string type)
        {
            var filters = View<ListView>("Filters");
            // The row tap goes through the list's own handler on the UI loop, then the loop drains
            // so the checkbox images update before the next assertion.
            MainLoop.Invoke(() => filters.NotifyRowTapped(Array.IndexOf(Types, type), null));
            Screen.RunUntilIdle();
        }

        static void Apply()
        {
            // Reached through the Filters list's parent StackLayout, where it must be the only
            // Button, rather than by name on screen.
            var apply = ((StackLayout)View<ListView>("Filters").Parent).Children.OfType<Button>().Single();
            MainLoop.Invoke(() => apply.SendClicked());
            Screen.RunUntilIdle();
        }

        static byte[] TileImage(string name)
        {
            var tile = Tiles.Single(t => t.Children.OfType<Label>().Single().Text == name);
            // Children[1] of a tile is taken to be its CachedImage; the stream is read
            // synchronously so its bytes can be compared with the stored image.
            using var stream = ((StreamImageSource)((CachedImage)tile.Children[1]).Source).Stream(CancellationToken.None).GetAwaiter().GetResult();
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return bytes.ToArray();
        }

        [Fact]
        public void Browse_loads_the_types_all_ticked_and_the_tiles_with_images_cached_once()
        {
            OpenTab();
            // Attraction 1 is Tower of London; its stored image is what the tile must show.
            byte[] seedImage = BackendHost.Store.Attraction(1).Image;
            Assert.Equal(seedImage, TileImage("Tower of London"));

            Screen.Tap("filterFrame");
            string screen = Screen.Show();
            foreach (string type in Types)
                Assert.Contains("checked_checkbox.png | " + type, screen);
            Assert.DoesNotContain("unchecked_checkbox", screen);

            // Replacing the stored image and leaving and re-entering the tab must not change the
            // tile: the image fetched first is still shown, which is the cached-once part of the
            // test name.
            BackendHost.Store.Attraction(1).Image = TestPhone.Png;
            Screen.Tab("Groups");
            Screen.Tab("Attractions");
            Assert.True(ShowsTiles(All), Screen.Show());
            Assert.Equal(seedImage, TileImage("Tower of London"));
        }

        [Fact]
        public void Search_shows_only_matches_or_the_empty_message_and_clearing_shows_all()
        {
            OpenTab();

            // The lowercase query still matches "ZSL London Zoo", so matching ignores case, and no
            // other name contains "zoo".
            Screen.Type("searchBox", "zoo");
            Assert.True(ShowsTiles("ZSL London Zoo"), Screen.Show());

            Screen.Type("searchBox", "Disneyland");
            Assert.True(TestPhone.WaitFor(() => Screen.Show().Contains("Could not find any Attractions")), Screen.Show());
            Assert.Empty(Tiles);

            // Clearing the box must bring back all six tiles and also remove the empty message.
            Screen.Type("searchBox", "");
            Assert.True(ShowsTiles(All), Screen.Show());
            Assert.DoesNotContain("Could not find any Attractions", Screen.Show());
        }

        [Fact]
        public void Filter_shows_only_the_ticked_types_and_none_ticked_shows_the_empty_message()
        {
            OpenTab();

            Screen.Tap("filterFrame");
            // Unticking three of the four types leaves only Zoos & Aquariums, so after Apply only
            // the zoo and aquarium tiles remain.
            TapFilter("Historic Sites");
            TapFilter("Sightseeing");
            TapFilter("Museums & Exhibitions");
            Assert.Contains("unchecked_checkbox.png | Sightseeing", Screen.Show());
            Apply();
            Assert.True(ShowsTiles("ZSL London Zoo", "SEA LIFE London Aquarium"), Screen.Show());

            Screen.Tap("filterFrame");
            // Ticking Sightseeing again adds London Eye, which keeps its seeded place before the
            // zoo tiles.
            TapFilter("Sightseeing");
            Apply();
            Assert.True(ShowsTiles("London Eye", "ZSL London Zoo", "SEA LIFE London Aquarium"), Screen.Show());

            Screen.Tap("filterFrame");
            // Unticking the last two ticked types leaves none; the screen then shows the empty
            // message rather than all tiles.
            TapFilter("Sightseeing");
            TapFilter("Zoos & Aquariums");
            Apply();
            Assert.True(TestPhone.WaitFor(() => Screen.Show().Contains("Could not find any Attractions")), Screen.Show());
        }

        [Fact]
        public void Details_show_the_card_map_and_banner_and_grey_layer_card_or_back_close_it()
        {
            OpenTab();
            var banner = View<AdBanner>("AttractionBanner");
            string[] keywords = null;
            int stops = 0;
            // Keeps the keywords of the latest startAD and counts stopAD, so each way of closing
            // the card can be checked to stop the ad exactly once.
            banner.startAD += (s, e) => keywords = ((AdArgs)e).keywords;
            banner.stopAD += (s, e) => stops++;

            Screen.Tap("Tower of London");
            string screen = Screen.Show();
            Assert.Contains("AttractionName \"Tower of London\"", screen);
            // Exact text of the price line, spacing included; any change to the card's formatting
            // breaks this check.
            Assert.Contains("Prices \"Single: £29.9  |   Group: £24.5\"", screen);
            Assert.Contains("Description \"Historic castle on the Thames, home of the Crown Jewels.\"", screen);
            Assert.Contains("MinimumNumber \"Minimum persons required for group price: 4\"", screen);
            var map = TestPhone.Find<Map>("AddressMap");
            Assert.Equal(51.5081, map.VisibleRegion.Center.Latitude);
            Assert.Equal(-0.0759, map.VisibleRegion.Center.Longitude);
            Assert.Equal("Tower of London", Assert.Single(map.Pins).Label);
            // The banner gets these three keywords for this attraction, in this order, and exactly
            // one ad has been shown so far.
            Assert.Equal(new[] { "Tower of London", "Tower Hill", "London" }, keywords);
            Assert.True(banner.IsVisible);
            Assert.Equal(1, Phone.AdsShown);

            // Three ways of closing the card follow: the grey layer, tapping the card, and Back.
            // Each raises stops by one, giving 1, 2 and 3.
            Screen.Tap("GrayLayout");
            Assert.False(View<StackLayout>("AttractionInfo").IsVisible);
            Assert.Equal(1, stops);

            Screen.Tap("London Eye");
            Assert.Contains("AttractionName \"London Eye\"", Screen.Show());
            Screen.Tap("AttractionInfo");
            Assert.False(View<StackLayout>("AttractionInfo").IsVisible);
            Assert.Equal(2, stops);

            Screen.Tap("Westminster Abbey");
            // Back closes the card without leaving the page and without sending the app to the
            // background.
            Screen.Back();
            Assert.False(View<StackLayout>("AttractionInfo").IsVisible);
            Assert.Equal(3, stops);
            Assert.IsType<AttractionMenu>(TestPhone.Page);
            Assert.False(Screen.InBackground);
        }

        [Fact]
        public void Register_interest_asks_at_exactly_the_minimum_then_sends_it_shows_an_ad_and_reloads()
        {
            OpenTab();
            Screen.Tap("Tower of London");
            Screen.Tap("RegisterButton");
            // Tower of London's minimum is 4, and the picker offers 0 up to that minimum, so
            // picking 4 lands exactly on it.
            Assert.Equal(new[] { "0", "1", "2", "3", "4" }, TestPhone.Find<Picker>("NumberOfPeople").Items);
            var confirm = TestPhone.Find<Button>("ConfirmButton");
            Assert.False(confirm.IsEnabled);

            // Ten days ahead; the end picker then allows dates from start+1 to start+14.
            DateTime start = DateTime.Today.AddDays(10);
            Screen.SetDate("StartDate", start);
            var end = TestPhone.Find<DatePicker>("EndDate");
            Assert.Equal(start.AddDays(1), end.MinimumDate);
            Assert.Equal(start.AddDays(14), end.MaximumDate);
            Screen.SetDate("EndDate", start.AddDays(2));
            Screen.Pick("NumberOfPeople", "4");
            Assert.True(confirm.IsEnabled);

            // Cancel in the confirmation dialog keeps the form open and writes nothing to the
            // store.
            Screen.Tap("ConfirmButton");
            Assert.Contains("\"Do you really have 4 people with you?\"", Screen.Dialog);
            Screen.Answer("Cancel");
            Assert.Contains("ConfirmButton", Screen.Show());
            Assert.Empty(BackendHost.Store.Interests);

            Screen.Tap("ConfirmButton");
            Screen.Answer("Yes");
            // After Yes the interest is written asynchronously, so the test polls until one
            // appears.
            Assert.True(TestPhone.WaitFor(() => BackendHost.Store.Interests.Count == 1), Screen.Show());
            var interest = BackendHost.Store.Interests[0];
            // The user ID is the account name prefixed with "google|", the attraction is 1, and
            // the dates are the ones picked.
            Assert.Equal(("google|alice", 1, 4, start, start.AddDays(2)),
                (interest.UserID, interest.AttractionID, interest.OurNumberOfPeople, interest.StartDate, interest.EndDate));
            Assert.Equal(2, Phone.AdsShown);   // the banner, then the interstitial
            Assert.True(ShowsTiles(All), Screen.Show());
            Assert.DoesNotContain("ConfirmButton", Screen.Show());
        }

        [Fact]
        public void Moving_the_start_date_back_keeps_the_end_date_1_to_14_days_after_it()
        {
            OpenTab();
            Screen.Tap("Tower of London");
            Screen.Tap("RegisterButton");

            // A far start date is picked first, then an earlier one, to check that the end bounds
            // follow the start downwards: 3 days ahead gives bounds of 4 and 17 days.
            Screen.SetDate("StartDate", DateTime.Today.AddDays(40));
            Screen.SetDate("StartDate", DateTime.Today.AddDays(3));

            var end = TestPhone.Find<DatePicker>("EndDate");
            Assert.Equal((DateTime.Today.AddDays(4), DateTime.Today.AddDays(17)), (end.MinimumDate, end.MaximumDate));
        }

        [Fact]
        public void Offline_shows_the_message_and_disables_filters_search_and_register_until_back_online()
        {
            TestPhone.Launch();
            TestPhone.SignIn("alice");
            // The network is dropped before the tab opens, so the first load already finds no
            // connection.
            Screen.SetNetwork(false);
            Screen.Tab("Attractions");

            Assert.True(TestPhone.WaitFor(() => Screen.Show().Contains("There is no Internet Access.")), Screen.Show());
            Assert.False(View<Frame>("filterFrame").IsEnabled);
            Assert.False(View<CustomEntry>("searchBox").IsEnabled);
            Assert.False(View<Button>("RegisterButton").IsEnabled);

            // Turning the network back on re-enables registration at once, with no wait.
            Screen.SetNetwork(true);
            Assert.True(View<Button>("RegisterButton").IsEnabled);
        }
    }
}
