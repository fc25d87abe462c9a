/*
 * Carries one attraction type read from backend JSON; the JsonProperty names bind the keys
 * AttractionTypeID and AttractionType even where the property casing differs.
 */
using Newtonsoft.Json;

namespace GroupDiscount.DataObjects
{
    public class AttractionType
    {
        private int attractionTypeID;
        private string attractionType;
        [JsonProperty(PropertyName = "AttractionTypeID")]
        public int AttractionTypeID
        {
            get => attractionTypeID;
            set => attractionTypeID = value;
        }

        [JsonProperty(PropertyName = "AttractionType")]
        public string Attractiontype
        {
            get => attractionType;
            set => attractionType = value;
        }
    }
}
