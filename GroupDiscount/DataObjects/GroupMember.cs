/*
 * Describes one user's membership in a group as exchanged in JSON: the user, the date range they
 * give, how many people they bring and their voting state. Each public property forwards to a
 * private auto-property, and the JsonProperty attributes fix the JSON keys.
 */
using System;
using Newtonsoft.Json;

namespace GroupDiscount.DataObjects
{
    public class GroupMember
    {
        private String groupID
        {
            get;
            set;
        }
        /// <summary>
        /// Holds the whole User object, including any profile image bytes it carries, not only the
        /// user's ID.
        /// </summary>
        private User user
        {
            get;
            set;
        }
        /// <summary>
        /// From and To are not checked against each other, so nothing here keeps From before To.
        /// </summary>
        private DateTime from
        {
            get;
            set;
        }
        private DateTime to
        {
            get;
            set;
        }
        private int numberOfPeople
        {
            get;
            set;
        }
        /// <summary>
        /// Voted and Vote are separate flags; a default false Vote alone cannot tell a no from a
        /// vote not yet cast.
        /// </summary>
        private bool voted
        {
            get;
            set;
        }
        private Boolean vote
        {
            get;
            set;
        }

        [JsonProperty(PropertyName = "GroupID")]
        public String GroupID
        {
            get => groupID;
            set => groupID = value;
        }

        [JsonProperty(PropertyName = "User")]
        public User User
        {
            get => user;
            set => user = value;
        }

        [JsonProperty(PropertyName = "From")]
        public DateTime From
        {
            get => from;
            set => from = value;
        }

        [JsonProperty(PropertyName = "To")]
        public DateTime To
        {
            get => to;
            set => to = value;
        }

        [JsonProperty(PropertyName = "NumberOfPeople")]
        public int NumberOfPeople { 
            get => numberOfPeople;
            set => numberOfPeople = value;
        }

        [JsonProperty(PropertyName = "Voted")]
        public bool Voted {
            get => voted;
            set => voted = value;
        }

        [JsonProperty(PropertyName = "Vote")]
        public Boolean Vote {
            get => vote;
            set => vote = value;
        }
    }
}
