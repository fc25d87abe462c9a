/*
 * Records one user's interest in an attraction as exchanged in JSON: how many people they bring,
 * the total number of people, the date range, and the group and vote state, without the attraction
 * object itself. Each public property forwards to a private field and carries a JsonProperty
 * attribute naming its JSON key.
 */
using System;
using Newtonsoft.Json;

namespace GroupDiscount.DataObjects
{
    public class UserAttractionInterestWithoutAttraction
    {
        #region Variables
        private String userID;
        private int attractionID;
        private int totalNumberOfPeople;
        private int ourNumberOfPeople;
        private DateTime startDate;
        private DateTime endDate;
        private String groupID;
        private String voted;
        #endregion Variables

        #region Related to json
        [JsonProperty(PropertyName = "UserID")]
        public String UserID
        {
            get => userID;
            set => userID = value;
        }

        [JsonProperty(PropertyName = "AttractionID")]
        public int AttractionID
        {
            get => attractionID;
            set => attractionID = value;
        }

        /// <summary>
        /// Both counts are plain ints, and nothing here relates OurNumberOfPeople to
        /// TotalNumberOfPeople.
        /// </summary>
        [JsonProperty(PropertyName = "TotalNumberOfPeople")]
        public int TotalNumberOfPeople
        {
            get => totalNumberOfPeople;
            set => totalNumberOfPeople = value;
        }

        [JsonProperty(PropertyName = "OurNumberOfPeople")]
        public int OurNumberOfPeople
        {
            get => ourNumberOfPeople;
            set => ourNumberOfPeople = value;
        }

        /// <summary>
        /// StartDate and EndDate stay DateTime.MinValue when never set or absent from the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "StartDate")]
        public DateTime StartDate
        {
            get => startDate;
            set => startDate = value;
        }

        [JsonProperty(PropertyName = "EndDate")]
        public DateTime EndDate
        {
            get => endDate;
            set => endDate = value;
        }

        /// <summary>
        /// GroupID and Voted are strings here, while Group uses an int GroupID and GroupMember a
        /// bool Voted, so values must be converted when copied between these types.
        /// </summary>
        [JsonProperty(PropertyName = "GroupID")]
        public String GroupID
        {
            get => groupID;
            set => groupID = value;
        }

        [JsonProperty(PropertyName = "Voted")]
        public String Voted
        {
            get => voted;
            set => voted = value;
        }
        #endregion Related to json
    }
}
