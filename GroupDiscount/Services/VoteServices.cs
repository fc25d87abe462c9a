/*
 * Keeps one SignalR client connection to the application's VoteHub for proposing dates and voting
 * on them within group rooms. Connect starts the connection, joins one room per group ID from the
 * backend manager's current-interest query, and registers handlers that turn GetVote calls into
 * Vote objects for OnVoteRequestReceived and GetResult calls into VoteResult objects for
 * OnResultReceived. The StateChanged handler rejoins the same rooms on every transition to
 * Connected. SendVote starts the connection when it is down, but SendProposal relies on an earlier
 * Connect. Disconnect leaves every room and then stops. The token from setToken travels as the
 * X-ZUMO-AUTH header.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GroupDiscount.DataObjects;
using GroupDiscount.DataManagers;
using Microsoft.AspNet.SignalR.Client;

namespace GroupDiscount.Services
{
    public class VoteServices
    {
        private static VoteServices defaultVote = new VoteServices();
        private readonly HubConnection _connection;
        private readonly IHubProxy _proxy;
        /// <summary>
        /// Queried afresh on each join or leave pass, so rooms follow the user's interests at that
        /// moment.
        /// </summary>
        BackendManager manager = BackendManager.DefaultManager;
        /// <summary>
        /// Guards both hub handlers; set after the first fresh Start and never cleared, so later
        /// Connect calls keep the handlers from the first one.
        /// </summary>
        bool subscribed;

        public VoteServices()
        {
            _connection = new HubConnection(Constants.ApplicationURL);
            // The proxy must exist before Start, so it is created with the connection.
            _proxy = _connection.CreateHubProxy("VoteHub");
            _connection.StateChanged += _connection_StateChanged;
        }


        /// <summary>
        /// Returns the shared VoteServices instance.
        /// </summary>
        public static VoteServices DefaultVoteService
        {
            get => defaultVote;
            private set => defaultVote = value;
        }

        public event EventHandler<Vote> OnVoteRequestReceived;
        public event EventHandler<VoteResult> OnResultReceived;

        public void setToken(string token)
        {
            // Overwrites an existing header instead of calling Add, which would throw on a
            // duplicate key.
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
            _connection.Headers.Remove("X-ZUMO-AUTH");
        }

        /// <summary>
        /// Rejoins the rooms for the user's current interests on every transition to Connected.
        /// This handler is async void, so it drops its own failures.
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

        public async Task Disconnect()
        {
            // Does nothing unless Connected; an error while leaving a room reaches the caller and
            // skips Stop.
            if (_connection.State == ConnectionState.Connected)
            {
                var groupList = await manager.getCurrentUserInterests("True");
                for (var i = 0; i < groupList.Count; i++)
                {
                    await RemoveGroup(groupList[i].GroupID);
                }


                _connection.Stop();
            }
        }

        public async Task Connect()
        {
            try
            {
                // Only a Disconnected connection is started here; Connected, Connecting and
                // Reconnecting fall to the rejoin-only branch.
                if (_connection.State != ConnectionState.Connected && _connection.State != ConnectionState.Connecting &&
                    _connection.State != ConnectionState.Reconnecting)
                {
                    await _connection.Start();


                    var groupList = await manager.getCurrentUserInterests("True");
                    for (var i = 0; i < groupList.Count; i++)
                    {
                        await JoinGroup(groupList[i].GroupID);
                    }

                    if (!subscribed)
                    {
                    // Handler arguments arrive in the order group ID, proposed time, user ID, user
                    // name, which differs from the order SendProposal sends.
                    _proxy.On<string, string, string, string>("GetVote",
                        (groupid, proposedDateTime, userid, username) =>
                        {
                            OnVoteRequestReceived?.Invoke(this,
                                new Vote
                                {
                                    userName = username,
                                    userID = userid,
                                    groupID = groupid,
                                    proposedDate = Convert.ToDateTime(proposedDateTime)
                                });
                        });

                    // yes and no stay strings, and voteResult must parse as an int or int.Parse
                    // throws. Registered once, on the first fresh Start.
                    _proxy.On<string, string, string, string, string>("GetResult",
                        (groupid, proposedDateTime, yes, no, voteResult) =>
                        {
                            OnResultReceived?.Invoke(this,
                                new VoteResult
                                {
                                    groupID = groupid,
                                    proposedDate = Convert.ToDateTime(proposedDateTime),
                                    yes = yes,
                                    no = no,
                                    voteResult = int.Parse(voteResult)
                                });
                        });
                    }
                    subscribed = true;
                }
                else
                {
                    // Runs when the connection is already up or coming up, so it only rejoins
                    // rooms and registers no handlers.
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
        /// Connect does not rethrow, so a failed start shows up as an error from the Invoke that
        /// follows.
        /// </summary>
        public async Task SendVote(Vote vote)
        {
            if (_connection.State != ConnectionState.Connected && _connection.State != ConnectionState.Connecting &&
                _connection.State != ConnectionState.Reconnecting)
            {
                await Connect();
                // Sends user ID, the vote value and group ID, in the order the hub's SendVote
                // expects.
                await _proxy.Invoke("SendVote", vote.userID, vote.vote, vote.groupID);
            }
            else
            {
                await _proxy.Invoke("SendVote", vote.userID, vote.vote, vote.groupID);
            }
        }

        /// <summary>
        /// Has no connection check; when the connection is not running, the Invoke itself fails.
        /// </summary>
        public async Task SendProposal(Vote vote)
        {
            await _proxy.Invoke("SendProposal", vote.userName, vote.userID,
                vote.proposedDate.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss.fff"), vote.groupID);
        }

        public async Task JoinGroup(string roomName)
        {
            // roomName is a group ID; both JoinGroup and RemoveGroup target the same room naming.
            await _proxy.Invoke("JoinGroup", roomName);
        }

        public async Task RemoveGroup(string roomName)
        {
            await _proxy.Invoke("RemoveGroup", roomName);
        }
    }
}
