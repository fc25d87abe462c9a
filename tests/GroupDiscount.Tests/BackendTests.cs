/*
 * Calls each data manager method directly against the backend in BackendHost.Store, acting as one
 * or more users in turn. Start launches a phone and signs in a new user. As switches the manager's
 * access and the app's UserID property to another user, and later calls run as that user until As
 * is called again. D builds dates in next year, so registrations always lie in the future.
 * AbbeyGroup builds a two-person group that several tests reuse. One test creates a profile
 * through the screens; the others call the managers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GroupDiscount.Backend;
using GroupDiscount.DataManagers;
using GroupDiscount.Stubs;
using Xamarin.Forms;
using Xunit;

namespace GroupDiscount.Tests
{
    /// <summary>Every data call of the app's managers against the backend stand-in.</summary>
    [Collection("Phone")]
    public class BackendTests
    {
        /// <summary>
        /// Attraction IDs, passed as strings to the manager calls; the trailing comment gives each
        /// attraction's minimum group size in the same order.
        /// </summary>
        internal const string Tower = "1", Eye = "2", Abbey = "4";   // minimum numbers 4, 6, 3
        static BackendManager M => BackendManager.DefaultManager;
        /// <summary>
        /// Uses next year so any month and day lie in the future whatever today is; a day that does
        /// not exist in that year, such as February 29, throws.
        /// </summary>
        internal static DateTime D(int month, int day) => new DateTime(DateTime.Today.Year + 1, month, day);

        /// <summary>A fresh phone on the Login page with a known user signed in to the app's client.</summary>
        internal static string Start(string account = "alice", string name = "Alice")
        {
            TestPhone.Launch();
            // AddUser creates the user, and As makes the phone act for them.
            return As(TestPhone.AddUser(account, name));
        }

        /// <summary>The phone now acts for this user (as after a sign-in).</summary>
        internal static string As(string userID)
        {
            // Gives the manager this user and a token issued for them, then sets the app's UserID
            // property, so later manager calls and app code both see this user.
            M.setAccess(userID, BackendHost.IssueToken(userID));
            Application.Current.Properties["UserID"] = userID;
            return userID;
        }

        /// <summary>alice (1) and bob (2) register for Westminster Abbey (minimum 3): a group; alice acts again.</summary>
        internal static async Task<string> AbbeyGroup(string alice)
        {
            // Alice brings 1 person and Bob brings 2, overlapping from June 21 to 23. 1 + 2 = 3 is
            // Westminster Abbey's minimum, so Bob's registration forms the group.
            await M.setUserInterest(Abbey, "1", D(6, 21), D(6, 23));
            As(TestPhone.AddUser("bob", "Bob"));
            await M.setUserInterest(Abbey, "2", D(6, 20), D(6, 25));
            As(alice);
            // With "True" only grouped interests come back, and alice has exactly one.
            return (await M.getCurrentUserInterests("True")).Single().GroupID;
        }

        [Fact]
        public async Task Attractions_are_listed_searched_filtered_and_one_comes_with_its_image()
        {
            string me = Start();
            // All six seeded attractions come back, and the search for "eye" matches only London
            // Eye.
            Assert.Equal(6, (await M.getAllAttractions("Attraction", me)).Count);
            Assert.Equal(new[] { "London Eye" }, (await M.searchAttractions("Attraction", me, "eye")).Select(a => a.Name));
            // Type 4 is Zoos & Aquariums, which holds attractions 5 and 6; the IDs are sorted so
            // the check does not depend on the returned order.
            var zoos = await M.getFilteredAttractions("Attraction", me, new System.Collections.Generic.List<int> { 4 });
            Assert.Equal(new[] { 5, 6 }, zoos.Select(a => a.AttractionID).OrderBy(i => i));
            var eye = Assert.Single(await M.getAttraction("Attraction", me, Eye));
            Assert.Equal(6, eye.MinimumNumber);
            // 0x89 is the first byte of the PNG signature, so the image came back as real image
            // bytes.
            Assert.Equal(0x89, eye.Image[0]);   // a PNG
        }

        [Fact]
        public async Task Attraction_types_come_from_both_managers()
        {
            Start();
            var types = await M.getAttractionTypes("AttractionType");
            Assert.Equal("Zoos & Aquariums", types.Single(t => t.AttractionTypeID == 4).Attractiontype);
            // Both managers must return the same type names in the same order.
            Assert.Equal(types.Select(t => t.Attractiontype), (await AttractionTypeManager.DefaultManager.getAttractionTypes("AttractionType")).Select(t => t.Attractiontype));
        }

        [Fact]
        public async Task An_interest_is_registered_changed_and_withdrawn()
        {
            Start();
            // A lone registration has no group, and its total equals its own count, 2.
            await M.setUserInterest(Tower, "2", D(3, 3), D(3, 5));
            var mine = Assert.Single(await M.getCurrentUserInterests("False"));
            Assert.Equal((2, 2, D(3, 3), "Tower of London"), (mine.OurNumberOfPeople, mine.TotalNumberOfPeople, mine.StartDate, mine.Attraction.Name));
            Assert.Null(mine.GroupID);

            // The old dates identify the interest to change; the count and dates after them are
            // its new values.
            await M.updateUserInterest(Tower, D(3, 3), D(3, 5), "3", D(3, 4), D(3, 8));
            mine = Assert.Single(await M.getCurrentUserInterests("False"));
            Assert.Equal((3, D(3, 4), D(3, 8)), (mine.OurNumberOfPeople, mine.StartDate, mine.EndDate));
            // Still no group, because 3 people is below Tower of London's minimum of 4.
            Assert.Empty(await M.getCurrentUserInterests("True"));

            await M.removeUserInterest(Tower, D(3, 4), D(3, 8));
            Assert.Empty(await M.getCurrentUserInterests("False"));
        }

        [Fact]
        public async Task Overlapping_interests_pool_and_become_a_group_at_exactly_the_minimum()
        {
            string alice = Start();
            // Trace: alice 1 (June 1-5) and bob 2 (June 4-10) overlap, so alice's total is 3.
            // Carol 1 (June 20-25) overlaps no one, so her total is 1. Dave 1 (June 5-6) overlaps
            // both alice and bob, which brings the pool to 4 and forms a group; carol stays out of
            // it.
            await M.setUserInterest(Tower, "1", D(6, 1), D(6, 5));
            string bob = As(TestPhone.AddUser("bob", "Bob"));
            await M.setUserInterest(Tower, "2", D(6, 4), D(6, 10));      // overlaps alice: pooled
            string carol = As(TestPhone.AddUser("carol", "Carol"));
            await M.setUserInterest(Tower, "1", D(6, 20), D(6, 25));     // overlaps no one
            Assert.Equal(1, (await M.getCurrentUserInterests("False")).Single().TotalNumberOfPeople);
            As(alice);
            var mine = (await M.getCurrentUserInterests("False")).Single();
            Assert.Equal((3, (string)null), (mine.TotalNumberOfPeople, mine.GroupID));

            As(TestPhone.AddUser("dave", "Dave"));
            await M.setUserInterest(Tower, "1", D(6, 5), D(6, 6));       // 4 = the minimum
            As(alice);
            string group = (await M.getCurrentUserInterests("True")).Single().GroupID;
            Assert.NotNull(group);
            var members = await M.getGroup(group);
            Assert.Equal(new[] { "google|alice", "google|bob", "google|dave" }, members.Select(i => i.UserID).OrderBy(u => u));
            Assert.All(members, i => Assert.Equal(4, i.TotalNumberOfPeople));
            // The only message in a new group is the system one, posted with user ID "0".
            Assert.Equal("0", (await M.getGroupChat(group, 10)).Single().userID);   // the system message
            As(carol);
            Assert.Empty(await M.getCurrentUserInterests("True"));
        }

        [Fact]
        public async Task A_group_gives_its_interests_info_and_chat()
        {
            string alice = Start();
            string group = await AbbeyGroup(alice);
            // The store is locked while messages are added directly, so the additions do not
            // interleave with backend requests on other threads.
            lock (BackendHost.Store)
                foreach (var text in new[] { "hi", "hello", "when?" })
                    BackendHost.Store.Group(group).Messages.Add(new Backend.ChatMessage { Username = "Bob", Message = text, userID = "google|bob", groupID = group });

            var interests = await M.getGroup(group);
            Assert.Equal(new[] { 1, 2 }, interests.Select(i => i.OurNumberOfPeople).OrderBy(n => n));
            Assert.All(interests, i => Assert.Equal("Westminster Abbey", i.Attraction.Name));

            // The second argument keeps only the latest two messages. Of the system message plus
            // the three added here, only "hello" and "when?" come back, oldest first.
            var info = await M.GetGroupInfo(group, 2);
            Assert.Equal(group, info.GroupID.ToString());
            Assert.Equal(new[] { "Alice", "Bob" }, info.GroupMembers.Select(m => m.User.Name).OrderBy(n => n));
            Assert.All(info.GroupMembers, m => Assert.Equal(TestPhone.Png, m.User.ProfileImage));
            Assert.Equal(new[] { "hello", "when?" }, info.Messages.Select(m => m.Message));
            // No date has been proposed or agreed yet, which shows as DateTime.MinValue.
            Assert.Equal((DateTime.MinValue, DateTime.MinValue), (info.ProposedDate, info.AgreedDate));
            Assert.Empty(await M.GetGroupDatesInfo(group));
            // Equals June 21, alice's own start date and the later of the two members' starts.
            Assert.Equal(D(6, 21), await M.GetMinimumDate(alice, group));

            Assert.Equal(new[] { "when?" }, (await M.getGroupChat(group, 1)).Select(m => m.Message));
            // ChatManager sees all four messages: the system one and the three added here.
            Assert.Equal(4, (await ChatManager.DefaultManager.getGroupChat(group, 10)).Count);
        }

        [Fact]
        public async Task Leaving_a_group_removes_the_member_and_says_so_in_the_chat()
        {
            string alice = Start();
            string group = await AbbeyGroup(alice);
            // Leaving needs the same attraction and dates alice registered with.
            await M.removeUserFromGroup(Abbey, D(6, 21), D(6, 23), group);

            Assert.Empty(await M.getCurrentUserInterests("False"));
            Assert.Equal("google|bob", (await M.getGroup(group)).Single().UserID);
            // The newest chat message announces the leave using her display name.
            Assert.Equal("Alice has left the group.", (await M.getGroupChat(group, 1)).Single().Message);
        }

        [Fact]
        public async Task Users_are_looked_up_by_id()
        {
            string me = Start();
            Assert.Equal("Alice", await M.getUserName(me));
            Assert.Equal("Alice", await UserAttractionInterestManager.DefaultManager.getUserName(me));
            // An unknown user ID throws rather than returning an empty name.
            await Assert.ThrowsAnyAsync<Exception>(() => M.getUserName("google|nobody"));
        }

        [Fact]
        public void A_new_user_creates_a_profile_with_a_picture_and_renames_it()
        {
            TestPhone.Launch();
            // The photo goes into the device gallery so that tapping profileImage picks it.
            string photo = Path.Combine(Screen.AppFolder, "me.png");
            File.WriteAllBytes(photo, TestPhone.Png);
            DeviceState.Gallery.Add(photo);
            // Signing in with a Google account that has no profile leads to the create-profile
            // screen.
            GroupDiscount.Stubs.Phone.GoogleAccount = "zoe";
            Screen.Tap("googleSignIn");
            Assert.True(TestPhone.WaitFor(() => TestPhone.Find<Button>("createProfile")?.IsVisible == true), Screen.Show());
            Screen.Tap("profileImage");
            Screen.Type("nickNameBox", "Zoe");
            // Both consent boxes are ticked before createProfile is tapped.
            Screen.Tap("dataprotection");
            Screen.Tap("termsandconditions");
            Screen.Tap("createProfile");
            Assert.True(TestPhone.WaitFor(() => TestPhone.OnTabs), Screen.Show());
            var zoe = BackendHost.Store.User("google|zoe");
            Assert.Equal("Zoe", zoe.Name);
            Assert.Equal(0x89, BackendHost.Store.Images[zoe.ImageName][0]);

            Screen.Tab("Profile");
            Screen.Type("nickname", "Zed");
            Screen.Tap("updateButton");
            // The rename is saved asynchronously, so the test polls the store's user object.
            Assert.True(TestPhone.WaitFor(() => zoe.Name == "Zed"), Screen.Show());
        }

        [Fact]
        public async Task An_expired_token_is_refreshed()
        {
            string me = Start();
            // A negative lifetime issues a token that has already expired. The lifetime is set
            // back to one hour before the refresh, so the new token is valid.
            BackendHost.TokenLifetime = TimeSpan.FromSeconds(-5);
            string old = BackendHost.IssueToken(me);
            BackendHost.TokenLifetime = TimeSpan.FromHours(1);
            M.setAccess(me, old);
            // The expired token is placed both in the client and in the app properties.
            Application.Current.Properties["AccessToken"] = old;
            Assert.False(M.ValidateToken());

            Assert.True(await M.refreshToken());
            Assert.True(M.ValidateToken());
            // The refreshed client token decodes to the same user, and the UserID property is
            // unchanged.
            Assert.Equal(me, BackendHost.CheckToken(M.CurrentClient.CurrentUser.MobileServiceAuthenticationToken));
            Assert.Equal(me, Application.Current.Properties["UserID"]);
        }

        [Fact]
        public async Task TodoItemManager_saves_items_and_lists_the_open_ones()
        {
            Start();
            var todo = TodoItemManager.DefaultManager;
            var milk = new TodoItem { Name = "milk" };
            await todo.SaveTaskAsync(milk);
            await todo.SaveTaskAsync(new TodoItem { Name = "bread" });
            // The first save inserts the item and assigns an Id; saving the same object again
            // updates it.
            Assert.NotNull(milk.Id);
            milk.Done = true;
            await todo.SaveTaskAsync(milk);
            // Only items that are not Done are listed, so milk drops out.
            Assert.Equal(new[] { "bread" }, (await todo.GetTodoItemsAsync()).Select(i => i.Name));
            Assert.False(string.IsNullOrEmpty(await todo.getTitle()));
        }

        [Fact]
        public async Task The_spare_managers_answer_like_BackendManager()
        {
            string alice = Start();
            var t = TestManager.DefaultManager;
            Assert.Equal(6, (await t.getAllAttractions("Attraction", alice)).Count);
            Assert.Equal("Tower of London", (await t.searchAttractions("Attraction", alice, "tower")).Single().Name);
            Assert.Equal(2, (await t.getFilteredAttractions("Attraction", alice, new System.Collections.Generic.List<int> { 4 })).Count);
            Assert.NotEmpty((await t.getAttraction("Attraction", alice, Tower)).Single().Image);

            var u = UserAttractionInterestManager.DefaultManager;
            // Eye's minimum is 6, so neither 2 nor 5 people ever forms a group here.
            await u.setUserInterest(Eye, "2", D(5, 1), D(5, 2));
            await u.updateUserInterest(Eye, D(5, 1), D(5, 2), "5", D(5, 1), D(5, 3));
            Assert.Equal(5, (await u.getCurrentUserInterests("False")).Single().OurNumberOfPeople);
            await u.removeUserInterest(Eye, D(5, 1), D(5, 3));
            Assert.Empty(await u.getCurrentUserInterests("False"));

            string group = await AbbeyGroup(alice);
            Assert.Equal(2, (await u.getGroup(group)).Count);
            Assert.Equal(D(6, 21), await u.GetMinimumDate(alice, group));
            // AgreedDate is set straight in the store, under its lock, to check that GroupsManager
            // reads it back.
            lock (BackendHost.Store) BackendHost.Store.Group(group).AgreedDate = D(6, 22);
            Assert.Equal(D(6, 22), await GroupsManager.DefaultManager.GetAgreedDate(group));
            Assert.Empty(await GroupsManager.DefaultManager.GetGroupDatesInfo(group));
            await u.removeUserFromGroup(Abbey, D(6, 21), D(6, 23), group);
            // After alice leaves, only bob's interest remains.
            Assert.Single(await u.getGroup(group));
        }
    }
}
