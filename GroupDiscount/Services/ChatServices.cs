/*
 * Keeps one SignalR client connection to the application's ChatHub and raises OnMessageReceived
 * for each GetMessage call the hub makes. Connect starts the connection, joins one hub room per
 * group ID returned by the backend manager's current-interest query, and registers the message
 * handler on first use. The StateChanged handler joins the same rooms again whenever the
 * connection reaches Connected. Send starts the connection first when it is down, and Disconnect
 * leaves every room before stopping. The X-ZUMO-AUTH header set through setToken stays on the
 * connection and goes with its requests.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GroupDiscount.DataManagers;
using GroupDiscount.DataObjects;
using Microsoft.AspNet.SignalR.Client;

namespace GroupDiscount.Services
{
    public class ChatServices
    {
        /// <summary>
        /// Built when the class is first used and exposed through DefaultChatService, whose setter
        /// is private, so callers share this one instance.
        /// </summary>
        private static ChatServices defaultChat = new ChatServices();
        private readonly HubConnection _connection;
        private readonly IHubProxy _proxy;
        /// <summary>
        /// Supplies the room list; it is queried again on every join or leave pass, so each pass
        /// uses the interests current at that moment.
        /// </summary>
        private BackendManager manager = BackendManager.DefaultManager;
        /// <summary>
        /// Set after the GetMessage handler is registered and never cleared, not even by
        /// Disconnect.
        /// </summary>
        private bool subscribed;

        public ChatServices()
        {
            _connection = new HubConnection(Constants.ApplicationURL);
            // The SignalR client needs hub proxies created before the connection starts, so this
            // happens here rather than in Connect.
            _proxy = _connection.CreateHubProxy("ChatHub");
            _connection.StateChanged += _connection_StateChanged;
        }

        public event EventHandler<ChatMessage> OnMessageReceived;

        public static ChatServices DefaultChatService
        {
            get => defaultChat;
            private set => defaultChat = value;
        }

        /// <summary>
        /// Headers is a dictionary whose Add throws on an existing key, so the key is overwritten
        /// when present; repeated calls keep a single header value.
        /// </summary>
        public void setToken(String token)
        {
            if (_connection.Headers.ContainsKey("X-ZUMO-AUTH"))
            {
                _connection.Headers["X-ZUMO-AUTH"] = token;
            }
            else
            {
                _connection.Headers.Add("X-ZUMO-AUTH", token);
            }
        }

        public void removeToken()
        {
            // Remove on a missing key just returns false, so calling this without a token set is
            // harmless.
            _connection.Headers.Remove("X-ZUMO-AUTH");
        }

        /// <summary>
        /// Each time the connection reaches Connected, rejoins the rooms for the user's current
        /// interests. This handler is async void, so it drops its own failures.
        /// </summary>
        private async void _connection_StateChanged(StateChange obj)
        {
            if (obj.NewState == ConnectionState.Connected)
            {
                try
                {
                var groupList = await manager.getCurrentUserInterests("True");
                for (var i = 0; i < groupList.Count; i++)
                {
                    await JoinGroup(groupList[i].GroupID);
                }
                }
                catch (Exception)
                {
                    //nothing: Connect joins the rooms as well
                }
            }
        }

        /// <summary>
        /// Acts only in the Connected state; when Connecting or Reconnecting nothing is left or
        /// stopped. An error from the interest query or a RemoveGroup call reaches the caller
        /// before Stop runs.
        /// </summary>
        public async Task Disconnect()
        {
            if (_connection.State == ConnectionState.Connected)
            {
                var groupList = await manager.getCurrentUserInterests("True");
                for (var i = 0; i < groupList.Count; i++)
                {
                    await RemoveGroup(groupList[i].GroupID);
                }


                _connection.Stop();
                _proxy.On<string, string, string, string>("GetMessage",
                    (name, message, userID, groupID) =>
                    {
                    });
            }
        }

        public async Task Connect()
        {
            try
            {
                // Only Disconnected passes this test, so Start runs only from a stopped
                // connection; the other three states take the rejoin-only branch.
                if (_connection.State != ConnectionState.Connected && _connection.State != ConnectionState.Connecting &&
                    _connection.State != ConnectionState.Reconnecting)
                {
                    await _connection.Start();


                    // With interests in groups A and B, JoinGroup("A") is awaited and then
                    // JoinGroup("B"); an empty list joins no room.
                    var groupList = await manager.getCurrentUserInterests("True");
                    for (var i = 0; i < groupList.Count; i++)
                    {
                        await JoinGroup(groupList[i].GroupID);
                    }

                    // Subscribes once, after the first fresh Start, so a later Connect adds no
                    // second GetMessage handler. A message with no one subscribed to
                    // OnMessageReceived is dropped.
                    if (!subscribed)
                    _proxy.On<string, string, string, string>("GetMessage",
                        (name, message, userID, groupID) =>
                        {
                            OnMessageReceived?.Invoke(this,
                                new ChatMessage
                                {
                                    Username = name,
                                    Message = message,
                                    userID = userID,
                                    groupID = groupID
                                });
                        }); //Assosiate GetMessage Method
                    subscribed = true;
                }
                else
                {
                    var groupList = await manager.getCurrentUserInterests("True");
                    for (var i = 0; i < groupList.Count; i++)
                    {
                        await JoinGroup(groupList[i].GroupID);
                    }
                }
            }
            catch (Exception)
            {
                // A connection left half made is stopped, so the next Connect (or Send) starts it
                // again, subscribes and joins the rooms.
                _connection.Stop();
            }
        }

        /// <summary>
        /// Connect swallows its own failures, so if it could not start, the Invoke that follows is
        /// where the caller sees the error.
        /// </summary>
        public async Task Send(ChatMessage message, string roomName, string userID)
        {
            if (_connection.State != ConnectionState.Connected && _connection.State != ConnectionState.Connecting &&
                _connection.State != ConnectionState.Reconnecting)
            {
                await Connect();
                // Arguments go as display name, message text, room, user ID; the hub method's
                // parameters must use this order.
                await _proxy.Invoke("SendMessage", message.Username, message.Message, roomName, userID);
            }
            else
            {
                await _proxy.Invoke("SendMessage", message.Username, message.Message, roomName, userID);
            }
        }

        /// <summary>
        /// roomName carries a group ID taken from the interest list.
        /// </summary>
        public async Task JoinGroup(string roomName)
        {
            await _proxy.Invoke("JoinGroup", roomName);
        }

        public async Task RemoveGroup(string roomName)
        {
            await _proxy.Invoke("RemoveGroup", roomName);
        }
    }
}
