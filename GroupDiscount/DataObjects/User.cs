/*
 * Holds one user both as a JSON payload and, through the SQLite PrimaryKey attribute on UserID, as
 * a local table row. The private auto-properties are the storage, and the public properties
 * forward to them under fixed JSON keys.
 */
using System;
using Newtonsoft.Json;
using SQLite;

namespace GroupDiscount.DataObjects
{
    public class User
    {
        private String userID
        {
            get;
            set;
        }
        private int typeId
        {
            get;
            set;
        }
        private String name
        {
            get;
            set;
        }
        private byte[] profileImage
        {
            get;
            set;
        }
        private String imageName
        {
            get;
            set;
        }
        private bool banned
        {
            get;
            set;
        }

        /// <summary>
        /// As the table key, UserID must be unique, so two users with the same ID cannot both be
        /// stored.
        /// </summary>
        [JsonProperty(PropertyName = "UserID"), PrimaryKey]
        public String UserID
        {
            get => userID;
            set => userID = value;
        }

        [JsonProperty(PropertyName = "Name")]
        public String Name
        {
            get => name;
            set => name = value;
        }

        [JsonProperty(PropertyName = "ImageName")]
        public String ImageName
        {
            get => imageName;
            set => imageName = value;
        }

        [JsonProperty(PropertyName = "TypeID")]
        public int TypeID
        {
            get => typeId;
            set => typeId = value;
        }

        /// <summary>
        /// The getter returns the same array it was given, so changing its bytes through one
        /// reference changes them for every holder.
        /// </summary>
        [JsonProperty(PropertyName = "ProfileImage")]
        public byte[] ProfileImage
        {
            get => profileImage;
            set => profileImage = value;
        }

        [JsonProperty(PropertyName = "Banned")]
        public bool Banned
        {
            get => banned;
            set => banned = value;
        }

    }
}
