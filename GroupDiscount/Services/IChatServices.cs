/*
 * Chat transport contract for connecting, joining or leaving named rooms, and sending messages;
 * incoming messages arrive through OnMessageReceived.
 */
using GroupDiscount.DataObjects;
using System;
using System.Threading.Tasks;

namespace GroupDiscount.Services
{
    public interface IChatServices
    {
        Task Connect();
        Task Send(ChatMessage message, string roomName, string userID);
        Task JoinGroup(string roomName);
        Task RemoveGroup(string roomName);
        event EventHandler<ChatMessage> OnMessageReceived;
        Task Disconnect();

        IChatServices getChatService();


    }
}
