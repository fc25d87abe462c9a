/*
 * A group's vote outcome for a proposed date: yes and no held as strings, plus an int result.
 */
using System;

namespace GroupDiscount.DataObjects
{
    public class VoteResult
    {
        public String groupID { get; set; }
        public DateTime proposedDate { get; set; }
        public String yes { get; set; }
        public String no { get; set; }
        public int voteResult { get; set; }
    }
}
