/*
 * Flat SQLite row for a group, keyed by groupID, with its proposed and agreed dates.
 */
using System;
using SQLite;

namespace GroupDiscount.DataObjects
{
    public class GroupToSave
    {
        [PrimaryKey]
        public int groupID { get; set; }
        public DateTime proposedDate { get; set; }
        public DateTime agreedDate { get; set; }
    }
}
