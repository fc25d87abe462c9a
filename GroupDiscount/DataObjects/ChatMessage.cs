/*
 * One chat message with sender name, sender ID, group ID and text, all strings.
 */
using System;
using Newtonsoft.Json;

namespace GroupDiscount.DataObjects
{
    public class ChatMessage
    {
        public String Username { get; set; }
        public String Message { get; set; }
        public String userID { get; set; }
        public String groupID { get; set; }
    }
}
