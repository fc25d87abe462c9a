/*
 * Checks BackupDB, a local database file holding groups, members, attractions, users and chat
 * messages. Most checks concern how GetGroupsAsync drops groups that have ended, together with
 * data that only they use. Each test opens its own database in a new temporary file, so nothing
 * carries over between tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GroupDiscount;
using GroupDiscount.DataObjects;
using Xunit;

namespace GroupDiscount.Tests
{
    /// <summary>The local cache that every offline path reads.</summary>
    public class BackupDBTests
    {
        /// <summary>
        /// A GUID file name gives each test an empty database.
        /// </summary>
        static BackupDB NewDatabase() => new BackupDB(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3"));

        /// <summary>
        /// Saves one group's rows: an interest for user u1 that ends on end and starts three days
        /// earlier, the group, its member u1 with a to date of memberEnd, the attraction, and one
        /// message.
        /// </summary>
        static async Task AddGroup(BackupDB db, string groupID, int attractionID, DateTime end, DateTime memberEnd)
        {
            await db.SaveGroupAsync(new UserAttractionInterestWithoutAttraction { GroupID = groupID, AttractionID = attractionID, UserID = "u1", StartDate = end.AddDays(-3), EndDate = end });
            await db.SaveGroup(new GroupToSave { groupID = int.Parse(groupID) });
            await db.SaveGroupMember(new GroupMemberToSave { groupIDandUserID = groupID + ",u1", to = memberEnd });
            await db.SaveAttractionAsync(new Attraction { AttractionID = attractionID, Name = "A" + attractionID });
            await db.SaveMessageAsync(new ChatMessage { groupID = groupID, Message = "hi", userID = "u1" });
        }

        [Fact]
        public async Task GetGroupsAsync_keeps_open_and_running_groups_and_purges_ended_ones()
        {
            var db = NewDatabase();
            // Group 1 ends in two days. Group 2 ended two days ago, but its member's to date is
            // tomorrow. Group 3 has ended, and its member's to date has passed too.
            await AddGroup(db, "1", 10, DateTime.Today.AddDays(2), DateTime.Today.AddDays(2));
            await AddGroup(db, "2", 20, DateTime.Today.AddDays(-2), DateTime.Today.AddDays(1));
            await AddGroup(db, "3", 30, DateTime.Today.AddDays(-2), DateTime.Today.AddDays(-2));

            var groups = await db.GetGroupsAsync();

            // Group 3 is purged together with its messages, attraction 30, group row and members,
            // while group 2 keeps all of its data.
            Assert.Equal(new[] { "1", "2" }, groups.Select(g => g.GroupID).OrderBy(g => g));
            Assert.Empty(await db.GetMessagesAsync("3"));
            Assert.Empty(await db.GetAttractionAsync(30));
            Assert.Null(await db.GetGroup(3));
            Assert.Empty(await db.GetGroupMembers("3"));
            Assert.Single(await db.GetMessagesAsync("2"));
            Assert.Single(await db.GetGroupMembers("2"));
        }

        [Fact]
        public async Task GetGroupsAsync_purges_only_the_ended_group_and_keeps_what_stays_in_use()
        {
            var db = NewDatabase();
            await AddGroup(db, "1", 10, DateTime.Today.AddDays(2), DateTime.Today.AddDays(2));
            // Group 3 shares attraction 10 with group 1, so purging group 3 must keep that
            // attraction.
            await AddGroup(db, "3", 10, DateTime.Today.AddDays(-2), DateTime.Today.AddDays(-2));   // ended; its attraction is group 1's
            await AddGroup(db, "2", 20, DateTime.Today.AddDays(-2), DateTime.Today.AddDays(1));    // ended, kept by a running booking
            // An ended interest with no GroupID for attraction 30 is used by nothing else, so its
            // attraction is removed.
            await db.SaveGroupAsync(new UserAttractionInterestWithoutAttraction { AttractionID = 30, UserID = "u1", StartDate = DateTime.Today.AddDays(-3), EndDate = DateTime.Today.AddDays(-1) });
            await db.SaveAttractionAsync(new Attraction { AttractionID = 30, Name = "A30" });   // an ended search that never matched

            Assert.Equal(new[] { "1", "2" }, (await db.GetGroupsAsync()).Select(g => g.GroupID).OrderBy(g => g));
            // A second call returns the same two groups, so the first purge left nothing more to
            // remove.
            Assert.Equal(new[] { "1", "2" }, (await db.GetGroupsAsync()).Select(g => g.GroupID).OrderBy(g => g));
            Assert.Single(await db.GetAttractionAsync(10));
            Assert.Single(await db.GetAttractionAsync(20));
            Assert.Empty(await db.GetAttractionAsync(30));
            Assert.Null(await db.GetGroup(3));
        }

        [Fact]
        public async Task Save_methods_insert_then_update()
        {
            var db = NewDatabase();
            // Each pair saves the same key twice. The second save replaces the first, and Single
            // shows that no duplicate row was added.
            await db.SaveGroup(new GroupToSave { groupID = 5, agreedDate = DateTime.Today });
            await db.SaveGroup(new GroupToSave { groupID = 5, agreedDate = DateTime.Today.AddDays(1) });
            await db.SaveGroupMember(new GroupMemberToSave { groupIDandUserID = "5,u1", numberOfPeople = 2 });
            await db.SaveGroupMember(new GroupMemberToSave { groupIDandUserID = "5,u1", numberOfPeople = 3 });
            await db.SaveUser(new User { UserID = "u1", Name = "Ann" });
            await db.SaveUser(new User { UserID = "u1", Name = "Anna" });

            Assert.Equal(DateTime.Today.AddDays(1), (await db.GetGroup(5)).agreedDate);
            Assert.Equal(3, Assert.Single(await db.GetGroupMembers("5")).numberOfPeople);
            Assert.Equal("Anna", (await db.GetUser("u1")).Name);
        }
    }
}
