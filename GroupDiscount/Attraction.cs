/*
 * Describes one attraction that is stored as a SQLite row and read from or written to JSON. Each
 * JsonProperty name equals its property's name, so the JSON keys and the C# names match one for
 * one.
 */
namespace GroupDiscount
{
    public class Attraction
    {
        

        /// <summary>
        /// AttractionID is the table's primary key. It is not marked AutoIncrement, so the id comes
        /// from the supplied data, and a duplicate id clashes on insert.
        /// </summary>
        [SQLite.PrimaryKey, Newtonsoft.Json.JsonProperty(PropertyName = "AttractionID")]
        public int AttractionID { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "Name")]
        public string Name { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "AttractionTypeID")]
        public int AttractionTypeID { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "MinimumNumber")]
        public int MinimumNumber { get; set; }

       [Newtonsoft.Json.JsonProperty(PropertyName = "Description")]
        public string Description { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "Address")]
        public string Address { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "City")]
        public string City { get; set; }

        /// <summary>
        /// Both prices are float, so cents can round.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "NormalPrice")]
        public float NormalPrice { get; set; }


        [Newtonsoft.Json.JsonProperty(PropertyName = "GroupPrice")]
        public float GroupPrice { get; set; }

        /// <summary>
        /// Newtonsoft.Json writes and reads a byte array as a base64 string.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Image")]
        public byte[] Image { get; set; }


        [Newtonsoft.Json.JsonProperty(PropertyName = "Website")]
        public string Website { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "CanBuyAtBooth")]
        public bool CanBuyAtBooth { get; set; }


        [Newtonsoft.Json.JsonProperty(PropertyName = "Latitude")]
        public double Latitude { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "Longitude")]
        public double Longitude { get; set; }
    }

    
}
