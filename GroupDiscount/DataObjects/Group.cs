/*
 * Holds a group as exchanged in JSON: its ID, members, chat messages, proposed date and agreed
 * date. Each public property forwards to a private auto-property of the same name in lower camel
 * case, and the JsonProperty attributes set the JSON keys.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GroupDiscount.DataObjects
{
    public class Group
    {
        private int groupID {
            get;
            set;
        }
        /// <summary>
        /// The member and message lists stay null until assigned, so callers must set or check them
        /// before adding items.
        /// </summary>
        private List<GroupMember> groupMembers {
            get;
            set;
        }
        private List<ChatMessage> messages {
            get;
            set;
        }
        /// <summary>
        /// DateTime is a value type, so a date never set or absent from the JSON stays
        /// DateTime.MinValue rather than null.
        /// </summary>
        private DateTime proposedDate { get; set; }
        private DateTime agreedDate { get; set; }

        [JsonProperty(PropertyName = "GroupID")]
        public int GroupID
        {
            get => groupID; 
            set => groupID = value;
        }

        [JsonProperty(PropertyName = "GroupMembers")]
        public List<GroupMember> GroupMembers { 
            get => groupMembers; 
            set => groupMembers = value;
        }

        [JsonProperty(PropertyName = "Messages")]
        public List<ChatMessage> Messages { 
            get => messages; 
            set => messages = value;
        }

        [JsonProperty(PropertyName = "ProposedDate")]
        public DateTime ProposedDate { 
            get => proposedDate; 
            set => proposedDate = value; 
        }
        [JsonProperty(PropertyName = "AgreedDate")]
        public DateTime AgreedDate { 
            get => agreedDate; 
            set => agreedDate = value; 
        }

    }
}
