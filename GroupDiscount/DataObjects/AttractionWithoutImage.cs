/*
 * Holds one attraction as exchanged in JSON, without image data: identity, type, minimum group
 * size, description, address, prices, booth flag and coordinates. Each public property reads and
 * writes a private backing field, and its JsonProperty attribute fixes the JSON key, so renaming a
 * property in C# does not change the wire format. Image bytes for an attraction are held
 * separately by AttractionImages under the same attraction ID.
 */
using System;
using Newtonsoft.Json;

namespace GroupDiscount.DataObjects
{
    public class AttractionWithoutImage
    {
        #region Attributes
        private int attractionID;
        private String name;
        private int attractionTypeID;
        private int minimumNumber;
        private String description;
        private String address;
        private String city;
        private float normalPrice;
        private float groupPrice;
        private String website;
        private bool canBuyAtBooth;
        private double latitude;
        private double longitude;
        #endregion
        #region Related to the json
        /// <summary>
        /// Every setter in this region stores its value unchanged, so nothing here validates IDs,
        /// counts, prices or coordinates.
        /// </summary>
        [JsonProperty(PropertyName = "AttractionID")]
        public int AttractionID
        {
            get => attractionID;
            set => attractionID = value;
        }

        [JsonProperty(PropertyName = "Name")]
        public String Name
        {
            get => name;
            set => name = value;
        }

        /// <summary>
        /// Uses the same AttractionTypeID key as AttractionType, so the two can be matched by this
        /// value.
        /// </summary>
        [JsonProperty(PropertyName = "AttractionTypeID")]
        public int AttractionTypeID
        {
            get => attractionTypeID;
            set => attractionTypeID = value;
        }

        [JsonProperty(PropertyName = "MinimumNumber")]
        public int MinimumNumber
        {
            get => minimumNumber;
            set => minimumNumber = value;
        }

        [JsonProperty(PropertyName = "Description")]
        public String Description
        {
            get => description;
            set => description = value;
        }

        [JsonProperty(PropertyName = "Address")]
        public String Address
        {
            get => address;
            set => address = value;
        }

        [JsonProperty(PropertyName = "City")]
        public String City
        {
            get => city;
            set => city = value;
        }

        /// <summary>
        /// Prices are float, so a value such as 9.99 is stored approximately; compare with a
        /// tolerance rather than with ==.
        /// </summary>
        [JsonProperty(PropertyName = "NormalPrice")]
        public float NormalPrice
        {
            get => normalPrice;
            set => normalPrice = value;
        }

        [JsonProperty(PropertyName = "GroupPrice")]
        public float GroupPrice
        {
            get => groupPrice;
            set => groupPrice = value;
        }

        [JsonProperty(PropertyName = "Website")]
        public String Website
        {
            get => website;
            set => website = value;
        }

        [JsonProperty(PropertyName = "CanBuyAtBooth")]
        public bool CanBuyAtBooth
        {
            get => canBuyAtBooth;
            set => canBuyAtBooth = value;
        }

        /// <summary>
        /// Latitude and longitude are doubles stored as given, with no range limits applied.
        /// </summary>
        [JsonProperty(PropertyName = "Latitude")]
        public double Latitude
        {
            get => latitude;
            set => latitude = value;
        }

        [JsonProperty(PropertyName = "Longitude")]
        public double Longitude
        {
            get => longitude;
            set => longitude = value;
        }
        #endregion
    }
}
