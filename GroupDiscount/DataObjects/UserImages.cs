/*
 * Pairs a user ID with that user's profile image bytes.
 */
using System;
namespace GroupDiscount.DataObjects
{
    public class UserImages
    {
        public String userID { get; set; }
        public byte[] profileImage { get; set; }
    }
}
