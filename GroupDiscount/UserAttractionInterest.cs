/*
 * Carries one user's interest in an attraction: a date range, two group-size counts, the group it
 * belongs to and a vote value. Each property wraps a private field and is mapped by JsonProperty
 * to a JSON name equal to the property name. This lets the records returned by the
 * UserAttractionInterest API calls in UserAttractionInterestManager deserialize into it.
 */
using System;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;

namespace GroupDiscount
{
    public class UserAttractionInterest
    {
        string userID;
        int totalNumberOfPeople;
        int ourNumberOfPeople;
        /// <summary>
        /// Both dates are full DateTime values here, but the manager sends date ranges to the
        /// server as yyyyMMdd strings, which keep no time of day.
        /// </summary>
        DateTime startDate;
        DateTime endDate;
        string groupID;
        string voted;
        Attraction attraction;

        [JsonProperty(PropertyName = "UserID")]
        public string UserID
        {
            get { return userID; }
            set { userID = value; }
        }

        [JsonProperty(PropertyName = "TotalNumberOfPeople")]
        public int TotalNumberOfPeople
        {
            get { return totalNumberOfPeople; }
            set { totalNumberOfPeople = value; }
        }

        [JsonProperty(PropertyName = "OurNumberOfPeople")]
        public int OurNumberOfPeople
        {
            get { return ourNumberOfPeople; }
            set { ourNumberOfPeople = value; }
        }

        [JsonProperty(PropertyName = "StartDate")]
        public DateTime StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }

        [JsonProperty(PropertyName = "EndDate")]
        public DateTime EndDate
        {
            get { return endDate; }
            set { endDate = value; }
        }
       
        [JsonProperty(PropertyName = "Attraction")]
        public Attraction Attraction
        {
            get { return attraction; }
            set { attraction = value; }
        }
        [JsonProperty(PropertyName = "GroupID")]
        public string GroupID
        {
            get { return groupID; }
            set { groupID = value; }
        }
        [JsonProperty(PropertyName = "Voted")]
        public string Voted
        {
            get { return voted; }
            set { voted = value; }
        }
    }
}
