/*
 * Keeps a local SQLite store of groups, group members, users, attractions, attraction images, chat
 * messages and attraction-interest rows, and wraps access to it in async methods. The constructor
 * opens one connection and creates every table before any other method can run. Most save methods
 * look up the row's key first, then insert it when absent or update it when present. Members
 * belong to a group only through the text before the first comma of their groupIDandUserID key.
 * GetGroupsAsync also prunes expired groups along with their chat, saved group, members and any
 * attraction that is no longer referenced.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GroupDiscount.DataObjects;

namespace GroupDiscount {
    public class BackupDB {
        /// <summary>
        /// The one async connection every method shares; the constructor sets it and nothing
        /// replaces it.
        /// </summary>
        readonly SQLiteAsyncConnection database;


        public BackupDB(string dbPath) {
            // Stores DateTime values as ticks, so EndDate and member date filters compare numbers.
            database = new SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks: true);
            // Wait() blocks the constructor until each table exists, so no method can query a
            // table that has not been created yet.
            database.CreateTableAsync<UserAttractionInterestWithoutAttraction>().Wait();
            database.CreateTableAsync<Attraction>().Wait();
            database.CreateTableAsync<AttractionImages>().Wait();
            database.CreateTableAsync<GroupToSave>().Wait();
            database.CreateTableAsync<GroupMemberToSave>().Wait();
            database.CreateTableAsync<ChatMessage>().Wait();
            database.CreateTableAsync<User>().Wait();
        }

        /// <summary>
        /// Upsert keyed by groupID: insert when no row has that ID, otherwise update. On an empty
        /// table it skips the lookup and inserts.
        /// </summary>
        public async Task SaveGroup(GroupToSave group) {
            if (await database.Table<GroupToSave>().CountAsync() > 0) {
                if ((await database.Table<GroupToSave>().Where(i => i.groupID == group.groupID).ToListAsync()).Count == 0) {
                    await database.InsertAsync(group);
                }
                else {
                    await database.UpdateAsync(group);
                }
            }
            else {
                await database.InsertAsync(group);
            }
        }
        /// <summary>
        /// Returns the first row with that groupID, or null when the table is empty or nothing
        /// matches.
        /// </summary>
        public async Task<GroupToSave> GetGroup(int groupID) {
            if (await database.Table<GroupToSave>().CountAsync() > 0) {
                var groupList = await database.Table<GroupToSave>().Where(i => i.groupID == groupID).ToListAsync();
                if (groupList.Count > 0) {
                    return groupList[0];
                }
                else {
                    return null;
                }
            }
            return null;

        }
        /// <summary>
        /// Callers can await the delete, and an exception here is passed back to them.
        /// </summary>
        public async Task DeleteGroup(int groupID) {
            // A missing group is a no-op; nothing is deleted and no error is raised.
            if (await database.Table<GroupToSave>().CountAsync() > 0) {
                if ((await database.Table<GroupToSave>().Where(i => i.groupID == groupID).ToListAsync()).Count > 0) {
                    await database.Table<GroupToSave>().Where(i => i.groupID == groupID).DeleteAsync();
                }
            }
        }

        /// <summary>
        /// Upsert keyed by groupIDandUserID, following the same insert-or-update steps as
        /// SaveGroup.
        /// </summary>
        public async Task SaveGroupMember(GroupMemberToSave groupMember) {
            if (await database.Table<GroupMemberToSave>().CountAsync() > 0) {
                if ((await database.Table<GroupMemberToSave>().Where(i => i.groupIDandUserID == groupMember.groupIDandUserID).ToListAsync()).Count == 0) {
                    await database.InsertAsync(groupMember);
                }
                else {
                    await database.UpdateAsync(groupMember);
                }
            }
            else {
                await database.InsertAsync(groupMember);
            }
        }

        /// <summary>
        /// Only the argument's groupIDandUserID is used to find the rows to delete.
        /// </summary>
        public async Task DeleteGroupMember(GroupMemberToSave groupMember) {
            if (await database.Table<GroupMemberToSave>().CountAsync() > 0) {
                if ((await database.Table<GroupMemberToSave>().Where(i => i.groupIDandUserID == groupMember.groupIDandUserID).ToListAsync()).Count > 0) {
                    await database.Table<GroupMemberToSave>().Where(i => i.groupIDandUserID == groupMember.groupIDandUserID).DeleteAsync();
                }
            }
        }

        /// <summary>
        /// Loads every member and filters in memory, since the group part is embedded in the key.
        /// Example: key "12,x" gives Substring(0, 2) = "12", which matches groupID "12". A key with
        /// no comma makes IndexOf return -1, and Substring then throws.
        /// </summary>
        public async Task<List<GroupMemberToSave>> GetGroupMembers(string groupID) {
            List<GroupMemberToSave> allGroupMembers = await database.Table<GroupMemberToSave>().ToListAsync();
            List<GroupMemberToSave> returningGroupMembers = new List<GroupMemberToSave>();
            foreach (GroupMemberToSave member in allGroupMembers) {
                if (member.groupIDandUserID.Substring(0, member.groupIDandUserID.IndexOf(",")) == groupID) {
                    returningGroupMembers.Add(member);
                }
            }
            return returningGroupMembers;
        }

        public async Task SaveUser(User user) {
            if (await database.Table<User>().CountAsync() > 0) {
                if ((await database.Table<User>().Where(i => i.UserID == user.UserID).ToListAsync()).Count == 0) {
                    await database.InsertAsync(user);
                }
                else {
                    await database.UpdateAsync(user);
                }
            }
            else {
                await database.InsertAsync(user);
            }
        }

        public async Task<User> GetUser(string userID) {
            // Indexes [0] directly, so an unknown userID throws ArgumentOutOfRangeException
            // instead of returning null as GetGroup does.
            return (await database.Table<User>().Where(i => i.UserID == userID).ToListAsync())[0];
        }

        /// <summary>
        /// Returns a list that may be empty, not a single attraction.
        /// </summary>
        public async Task<List<Attraction>> GetAttractionAsync(int attractionID) {
            return await database.Table<Attraction>().Where(i => i.AttractionID == attractionID).ToListAsync();
        }

        public async Task<List<AttractionImages>> GetAttractionImage(int attractionID) {
            return await database.Table<AttractionImages>().Where(i => i.attractionID == attractionID).ToListAsync();
        }

        public async Task<List<ChatMessage>> GetMessagesAsync(string groupId) {
            // An empty table returns a fresh empty list; otherwise the result is filtered by
            // groupID.
            if (await database.Table<ChatMessage>().CountAsync() > 0) {
                return await database.Table<ChatMessage>().Where(i => i.groupID == groupId).ToListAsync();
            }
            else {
                return new List<ChatMessage>();
            }  
        }

        /// <summary>
        /// Returns the interest rows whose GroupID equals the argument.
        /// </summary>
        public async Task<List<UserAttractionInterestWithoutAttraction>> GetGroupMembersAsync(string groupID) {
            return await database.Table<UserAttractionInterestWithoutAttraction>().Where(i => i.GroupID == groupID).ToListAsync();
        }

        public async Task<List<UserAttractionInterestWithoutAttraction>> GetGroupsAsync() {
            // Rows ending today or later are returned as they are. Rows that ended before today
            // are each checked below and are either pruned or kept.
            List<UserAttractionInterestWithoutAttraction> openGroups = await database.Table<UserAttractionInterestWithoutAttraction>().Where(i => i.EndDate >= DateTime.Today).ToListAsync();
            List<UserAttractionInterestWithoutAttraction> closedGroups = await database.Table<UserAttractionInterestWithoutAttraction>().Where(i => i.EndDate < DateTime.Today).ToListAsync();
            if (closedGroups.Count > 0) {
                for (int index = 0; index < closedGroups.Count; index++) {
                    string groupToCompare = closedGroups[index].GroupID;
                    int attractionToCompare = closedGroups[index].AttractionID;
                    bool isClosed = true;

                    // Every member row is reloaded for each expired interest row.
                    List<GroupMemberToSave> allMembers = await database.Table<GroupMemberToSave>().ToListAsync();
                    foreach (GroupMemberToSave member in allMembers) {
                        if (member.groupIDandUserID.Substring(0, member.groupIDandUserID.IndexOf(",")) == groupToCompare) {
                            // A group stays open while any of its members has a to date (compared
                            // by UTC date) of today or later. Example: EndDate yesterday, one
                            // member to tomorrow, so isClosed is false and the row is kept.
                            if (member.to.Date >= DateTime.UtcNow.Date) {
                                isClosed = false;
                                break;
                            }
                        }
                    }
                    if (isClosed) {
                        // Chat, saved group and members go first, then this group's interest row;
                        // the attraction goes last, and only when no row that stays uses it.
                        await database.Table<ChatMessage>().Where(i => i.groupID == groupToCompare).DeleteAsync();
                        // A search that never matched has no saved group. GroupToSave keys groups
                        // by int while the other tables use strings, so the ID is parsed here and
                        // throws if it is not numeric.
                        if (groupToCompare != null) {
                            int groupNumber = int.Parse(groupToCompare);
                            await database.Table<GroupToSave>().Where(i => i.groupID == groupNumber).DeleteAsync();
                        }
                        // Walks the member list loaded before the deletes and removes each row
                        // whose key prefix matches this group.
                        foreach (GroupMemberToSave member in allMembers) {
                            if (member.groupIDandUserID.Substring(0, member.groupIDandUserID.IndexOf(",")) == groupToCompare) {
                                await database.Table<GroupMemberToSave>().Where(i => i.groupIDandUserID == member.groupIDandUserID).DeleteAsync();
                            }
                        }
                        // Only this group's expired rows are removed; a row for the same group
                        // with a later EndDate stays.
                        await database.Table<UserAttractionInterestWithoutAttraction>().Where(i => i.GroupID == groupToCompare && i.EndDate < DateTime.Today).DeleteAsync();
                        // The attraction is deleted only when no remaining interest row references
                        // its AttractionID.
                        if (await database.Table<UserAttractionInterestWithoutAttraction>().Where(i => i.AttractionID == attractionToCompare).CountAsync() == 0) {
                            await database.Table<Attraction>().Where(i => i.AttractionID == attractionToCompare).DeleteAsync();
                        }
                    }
                    else {
                        // Kept rows are appended after the open ones, so still-active expired
                        // groups come last in the result.
                        openGroups.Add(closedGroups[index]);
                    }
                }
            }
            return openGroups;
        }
        public Task<int> SaveMessageAsync(ChatMessage item) {
            // Always inserts, with no check for an existing row.
            return database.InsertAsync(item);
        }
        /// <summary>
        /// Inserts an interest row, not a GroupToSave, and has no insert-or-update step.
        /// </summary>
        public Task<int> SaveGroupAsync(UserAttractionInterestWithoutAttraction item) {
            return database.InsertAsync(item);
        }

        /// <summary>
        /// Returns the row count from the insert or update. On an empty table, an insert failure is
        /// caught and returns 0; on the non-empty path, exceptions reach the caller.
        /// </summary>
        public async Task<int> SaveAttractionAsync(Attraction item) {
            if (await database.Table<Attraction>().CountAsync() > 0) {
                if ((await database.Table<Attraction>().Where(i => i.AttractionID == item.AttractionID).ToListAsync()).Count == 0) {
                    return await database.InsertAsync(item);
                }
                else {
                    return await database.UpdateAsync(item);
                }
            }
            else {
                try {
                    return await database.InsertAsync(item);
                }
                catch (Exception) {
                    return 0;
                }
            }
        }

        public Task<int> SaveAttractionImageAsync(AttractionImages item) {
            // Always inserts; images are never updated here.
            return database.InsertAsync(item);
        }

        public Task<int> ResetMessages(string groupID) {
            // Deletes only this group's messages and returns how many were removed.
            return database.Table<ChatMessage>().Where(i => i.groupID == groupID).DeleteAsync();
        }
        public Task<int> ResetGroups() {
            // Clears every interest row while leaving saved groups and members in place.
            return database.DeleteAllAsync<UserAttractionInterestWithoutAttraction>();
        }
        public Task<int> ResetAttractions() {
            // Clears attractions; AttractionImages rows are left as they are.
            return database.DeleteAllAsync<Attraction>();
        }
    }
}
