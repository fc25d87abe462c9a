/*
 * One member's vote on a group's proposed date, held as an int with the voter's name and ID.
 */
using System;

namespace GroupDiscount.DataObjects
{
    public class Vote
    {
        public String userName { get; set; }
        public String userID { get; set; }
        public String groupID { get; set; }
        public DateTime proposedDate { get; set; }
        public int vote { get; set; }
    }
}
