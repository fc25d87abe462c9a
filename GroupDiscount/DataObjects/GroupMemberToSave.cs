/*
 * Flat SQLite row for a group member, keyed by the single string column groupIDandUserID, so each
 * key value can be stored only once.
 */
using System;
using SQLite;

namespace GroupDiscount.DataObjects
{
    public class GroupMemberToSave
    {
        [PrimaryKey]
        public String groupIDandUserID { get; set; }
        public DateTime from { get; set; }
        public DateTime to { get; set; }
        public int numberOfPeople { get; set; }
        public bool voted { get; set; }
        public Boolean vote { get; set; }
    }
}
