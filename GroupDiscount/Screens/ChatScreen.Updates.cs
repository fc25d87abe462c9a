/*
 * Keeps the open group chat screen in step with the live chat and vote events and with the locally
 * cached copy of the group. fireOnAppearing, run from OnAppearing, marks the group open, attaches
 * the three event handlers, connects the services when online and calls UpdateGroupInfo.
 * UpdateGroupInfo loads the group from the backend or the cache, rebuilds the shown message list
 * and clears firstStart, and only then does the message handler accept messages. Incoming messages
 * are checked against the last accepted one, saved, and then either appended with styling or, for
 * a sender who is not a member, cause a full reload. Vote requests set underVote and show the
 * question; results clear it, which ends the button pulse loop in optionSelected. OnDisappearing
 * detaches the handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Linq;
using GroupDiscount.DataObjects;
using GroupDiscount.Services;
using Newtonsoft.Json;
using Plugin.Media;
using Microcharts;
using FFImageLoading.Forms;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using FFImageLoading.Transformations;
using SkiaSharp;
using FFImageLoading;
using Plugin.Connectivity;

namespace GroupDiscount.Screens
{
    public partial class ChatScreen : ContentPage
    {
        /// <summary>
        /// Handles the end of a vote. A voteResult of 1 means the vote passed, 0 means it failed
        /// and any other value means it expired; each case saves the group's dates and opens the
        /// result panel.
        /// </summary>
        private void VoteServices_OnResultReceived(object sender, VoteResult e)
        {
            // The results of the user's other groups reach this screen too; only its own is shown.
            if (e.groupID != groupID) return;
            // The save and every label and visibility change run inside one main-thread callback,
            // because the event may be raised off the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                GroupToSave newGroup;
                if (e.voteResult == 1)
                {
                    // new DateTime() is DateTime.MinValue, used here as "no proposal"; the voted
                    // date becomes the agreed date.
                    group.ProposedDate = new DateTime();
                    group.AgreedDate = e.proposedDate;
                    newGroup = new GroupToSave() { groupID = group.GroupID, agreedDate = group.AgreedDate, proposedDate = group.ProposedDate };
                    // This is the same cached record that UpdateGroupInfo reads back with GetGroup
                    // when it is offline, so the agreed date survives a reload without connection.
                    await App.Database.SaveGroup(newGroup);
                    VoteResultTitle.Text = "Vote Passed!";
                    VoteResultShadow.Text = "Vote Passed!";
                    // TimeOfDay.Minutes is an int with no padding, so minutes 0 to 9 get a literal
                    // "0" added. For example, 14:05 is shown as "14:05" and not "14:5". The hour
                    // is never padded, so 9:30 is shown as "9:30". The date, hour and minutes all
                    // come from the local time, so near midnight they name the same day.
                    if (e.proposedDate.ToLocalTime().TimeOfDay.Minutes > 9)
                    {
                        // Each visible label has a twin shadow label that is given identical text,
                        // so any change to the wording must be made in both.
                        VoteResult.Text = "Consensus reached to meet on " + e.proposedDate.ToLocalTime().Date.ToString("dd/MM/yyyy") + " at " + e.proposedDate.ToLocalTime().TimeOfDay.Hours + ":" + e.proposedDate.ToLocalTime().TimeOfDay.Minutes + "!";
                        ResultShadowText.Text = "Consensus reached to meet on " + e.proposedDate.ToLocalTime().Date.ToString("dd/MM/yyyy") + " at " + e.proposedDate.ToLocalTime().TimeOfDay.Hours + ":" + e.proposedDate.ToLocalTime().TimeOfDay.Minutes + "!";
                        VotingStatus.Text = "Meeting on " + e.proposedDate.ToLocalTime().Date.ToString("dd/MM/yyyy") + " at " + e.proposedDate.ToLocalTime().TimeOfDay.Hours + ":" + e.proposedDate.ToLocalTime().TimeOfDay.Minutes + "!";
                    }
                    else {
                        VoteResult.Text = "Consensus reached to meet on " + e.proposedDate.ToLocalTime().Date.ToString("dd/MM/yyyy") + " at " + e.proposedDate.ToLocalTime().TimeOfDay.Hours + ":0" + e.proposedDate.ToLocalTime().TimeOfDay.Minutes + "!";
                        ResultShadowText.Text = "Consensus reached to meet on " + e.proposedDate.ToLocalTime().Date.ToString("dd/MM/yyyy") + " at " + e.proposedDate.ToLocalTime().TimeOfDay.Hours + ":0" + e.proposedDate.ToLocalTime().TimeOfDay.Minutes + "!";
                        VotingStatus.Text = "Meeting on " + e.proposedDate.ToLocalTime().Date.ToString("dd/MM/yyyy") + " at " + e.proposedDate.ToLocalTime().TimeOfDay.Hours + ":0" + e.proposedDate.ToLocalTime().TimeOfDay.Minutes + "!";
                    }
                        
                    
                }
                else {
                    group.ProposedDate = new DateTime();
                    group.AgreedDate = new DateTime();
                    // On a failed or expired vote, the cleared record is saved, so the stored
                    // group loses the proposal and any agreed date.
                    newGroup = new GroupToSave();
                    newGroup.groupID = group.GroupID;
                    newGroup.agreedDate = group.AgreedDate;
                    newGroup.proposedDate = group.ProposedDate;
                    await App.Database.SaveGroup(newGroup);
                    // Here 0 means a failed vote; any other value that is not 1 falls into the
                    // expired branch.
                    if (e.voteResult == 0)
                    {
                        VoteResultTitle.Text = "Vote did not pass!";
                        VoteResultShadow.Text = "Vote did not pass!";
                        VoteResult.Text = "A consensus was not reached!";
                        ResultShadowText.Text = "A consensus was not reached!";
                    }
                    else {
                        VoteResultTitle.Text = "Vote expired!";
                        VoteResultShadow.Text = "Vote expired!";
                        VoteResult.Text = "Some members did not vote in time!";
                        ResultShadowText.Text = "Some members did not vote in time!";
                    } 
                    VotingStatus.Text = "No date or time agreed yet.";
                }
                // Panel switch: the result panel and its shadow are shown, the question and
                // proposal panels are hidden, and the gray overlay and vote box are made visible
                // before they fade in.
                Result.IsVisible = true;
                ResultShadow.IsVisible = true;
                Vote.IsVisible = false;
                VoteShadow.IsVisible = false;
                ProposeVote.IsVisible = false;
                proposeVoteShadow.IsVisible = false;
                GrayLayout.IsVisible = true;
                VoteBox.IsVisible = true;
                VoteBoxShadow.IsVisible = true;
                // The fades are not awaited, so all three run together for 200 ms and the handler
                // goes on at once; the overlay ends at 0.7 opacity and the box shadow at 0.5.
                GrayLayout.FadeTo(0.7, 200);
                VoteBox.FadeTo(1, 200);
                VoteBoxShadow.FadeTo(0.5, 200);
                yesImage.IsVisible = true;
                noImage.IsVisible = true;
                // The yes and no counts arrive already as text and are shown as received.
                yesNumber.Text = e.yes;
                noNumber.Text = e.no;
                // Clearing hasAlreadyVoted lets VoteServices_OnVoteRequestReceived accept the next
                // vote request for this group.
                hasAlreadyVoted = false;

                // Restores the colour that the pulse in optionSelected set. Clearing underVote
                // stops that pulse loop once its current pass ends.
                callVoteButton.BackgroundColor = Color.FromHex("#2f5597");
                underVote = false;

            });
        }

        /// <summary>
        /// Shows an incoming vote question for this group and stores its proposed date.
        /// </summary>
        private void VoteServices_OnVoteRequestReceived(object sender, Vote e)
        {
            // While hasAlreadyVoted is set, incoming vote requests are ignored entirely, including
            // the date save and the dialog; so are those of the user's other groups.
            if (!hasAlreadyVoted && e.groupID == groupID)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Only the in-memory group is updated here; the database save comes at the end
                    // of this callback.
                    group.ProposedDate = e.proposedDate;
                    VotingStatus.Text = "Voting in progress....";
                    // Minutes use the same padding as in the result handler, so 18:07 is shown as
                    // "18:07". DateTime.Hour gives the same value as TimeOfDay.Hours.
                    if (e.proposedDate.ToLocalTime().TimeOfDay.Minutes > 9)
                    {
                        VoteText.Text = e.userName + " has initiated a vote. \n Do you agree to meet on " + e.proposedDate.ToLocalTime().Date.ToString("dd/MM/yyyy") + " at " + e.proposedDate.ToLocalTime().Hour + ":" + e.proposedDate.ToLocalTime().TimeOfDay.Minutes + " ?";
                        ProposedVoteShadowText.Text = e.userName + " has initiated a vote. \n Do you agree to meet on " + e.proposedDate.ToLocalTime().Date.ToString("dd/MM/yyyy") + " at " + e.proposedDate.ToLocalTime().Hour + ":" + e.proposedDate.ToLocalTime().TimeOfDay.Minutes + " ?";
                    }
                    else {
                        VoteText.Text = e.userName + " has initiated a vote. \n Do you agree to meet on " + e.proposedDate.ToLocalTime().Date.ToString("dd/MM/yyyy") + " at " + e.proposedDate.ToLocalTime().Hour + ":0" + e.proposedDate.ToLocalTime().TimeOfDay.Minutes + " ?";
                        ProposedVoteShadowText.Text = e.userName + " has initiated a vote. \n Do you agree to meet on " + e.proposedDate.ToLocalTime().Date.ToString("dd/MM/yyyy") + " at " + e.proposedDate.ToLocalTime().Hour + ":0" + e.proposedDate.ToLocalTime().TimeOfDay.Minutes + " ?";

                    }
                    // The question panel is shown and the proposal and result panels are hidden,
                    // which is the reverse of the result handler.
                    Vote.IsVisible = true;
                    VoteShadow.IsVisible = true;
                    ProposeVote.IsVisible = false;
                    proposeVoteShadow.IsVisible = false;
                    Result.IsVisible = false;
                    ResultShadow.IsVisible = false;
                    GrayLayout.IsVisible = true;
                    VoteBox.IsVisible = true;
                    VoteBoxShadow.IsVisible = true;
                    // While underVote is true, the option 3 loop in optionSelected keeps pulsing
                    // the call-vote button.
                    underVote = true;
                    GrayLayout.FadeTo(0.7, 200);
                    VoteBox.FadeTo(1, 200);
                    VoteBoxShadow.FadeTo(0.5, 200);

                    // The proposed date is saved once the question is drawn, keeping the agreed
                    // date that was already there; a result that arrives meanwhile is drawn over it.
                    var newGroup = new GroupToSave() { groupID = group.GroupID, agreedDate = group.AgreedDate, proposedDate = group.ProposedDate };
                    await App.Database.SaveGroup(newGroup);
                });
            }       
        }
        /// <summary>
        /// Accepts a chat message for this group, stores it and either adds it to the screen or
        /// reloads the group. It is async void, so callers cannot await it and exceptions are not
        /// returned to them.
        /// </summary>
        private async void _chatServices_OnMessageReceived(object sender, ChatMessage e)
        {
            // Until UpdateGroupInfo has finished at least once, firstStart is true and every
            // incoming message is dropped.
            if (!firstStart)
            {
                // A deep comparison of every property of the message against the last accepted
                // one, using CompareNetObjects. A message that differs is accepted at once; an
                // identical one goes to the time-window branch below.
                if (!new KellermanSoftware.CompareNetObjects.CompareLogic().Compare(e, previousChatMessage).AreEqual)
                {
                    // Messages for other groups are neither saved nor remembered as the previous
                    // message.
                    if (e.groupID == groupID)
                    {
                        group.Messages.Add(new ChatMessage() { Message = e.Message, userID = e.userID, Username = e.Username, groupID = e.groupID });
                        // Only four fields are copied into previousChatMessage, and the comparison
                        // above is made against this copy.
                        previousChatMessage = new ChatMessage() { Message = e.Message, userID = e.userID, Username = e.Username, groupID = e.groupID };
                        // The time of acceptance starts the window in which an identical message
                        // is ignored.
                        lastMessageAcceptedAt = System.DateTime.Now;
                        // The message is saved under this screen's groupID, so an offline reload
                        // reads it back from the cache.
                        await App.Database.SaveMessageAsync(new ChatMessage()
                        {
                            Username = e.Username,
                            userID = e.userID,
                            Message = e.Message,
                            groupID = groupID,
                        });
                        // A sender who is not among the loaded members causes a full reload
                        // instead of an append. UpdateGroupInfo replaces the group and rebuilds
                        // the shown list from the loaded messages.
                        if (group.GroupMembers.Where(u => u.User.UserID == e.userID).ToList().Count == 0)
                        {
                            // Once left is set, a message from an unknown sender is only saved and
                            // nothing more happens.
                            if (!left)
                            {

                                if (e.userID == "0")
                                {
                                    // This flag marks the reload as caused by a system message;
                                    // UpdateGroupInfo clears it.
                                    systemMessage = true;
                                }
                                await UpdateGroupInfo();
                            }
                        }
                        else {
                            Color textColor;
                            Color color;
                            LayoutOptions alignment;
                            LayoutOptions location;
                            double leftWidht, leftheight, rightwidht, rightheight;
                            // Styling by sender. The user's own messages use white text on the
                            // blue bubble, aligned to the end, with a 50 by 50 picture on the
                            // right and none on the left.
                            if (e.userID == Application.Current.Properties["UserID"].ToString())
                            {
                                textColor = Color.White;
                                color = Color.FromHex("#2f5597");
                                alignment = LayoutOptions.End;
                                location = LayoutOptions.End;
                                leftWidht = 0;
                                leftheight = 0;
                                rightwidht = 50;
                                rightheight = 50;
                            }
                            else if (e.userID == "0")
                            {
                                // A system message is centred, in green, with a transparent bubble
                                // and both picture slots at size 0.
                                textColor = Color.Green;
                                color = Color.Transparent;
                                alignment = LayoutOptions.Center;
                                location = LayoutOptions.Center;
                                leftWidht = 0;
                                leftheight = 0;
                                rightwidht = 0;
                                rightheight = 0;
                            }
                            else {
                                // Any other member's message uses black text on white, aligned to
                                // the start, with the 50 by 50 picture on the left.
                                textColor = Color.Black;
                                color = Color.White;
                                alignment = LayoutOptions.Start;
                                location = LayoutOptions.Start;
                                leftWidht = 50;
                                leftheight = 50;
                                rightwidht = 0;
                                rightheight = 0;
                            }
                            ImageSource imageLeftSource = null;
                            ImageSource imageRightSource = null;
                            if (e.userID == Application.Current.Properties["UserID"].ToString())
                            {
                                // Single needs exactly one picture entry for the sender; it throws
                                // if there is none or if there are several.
                                imageRightSource = userImages.Where(i => i.Key == e.userID).Single().Value;
                            }
                            else if (e.userID != "0")
                            {
                                // System messages get no picture, so both sources stay null.
                                imageLeftSource = userImages.Where(i => i.Key == e.userID).Single().Value;
                            }
                            messagesToDisplay.Add(new ChatMessageToDisplay()
                            {
                                Username = e.Username,
                                Message = e.Message,
                                textColor = textColor,
                                color = color,
                                alignment = alignment,
                                location = location,
                                imageLeft = imageLeftSource,
                                imageRight = imageRightSource,
                                widhtLeft = leftWidht,
                                heightLeft = leftheight,
                                widhtRight = rightwidht,
                                heightRight = rightheight
                            });
                            // A message from someone else that arrives while the list is not at
                            // its end only shows the NewMessages indicator. The user's own
                            // messages, and any message that arrives when the list is at its end,
                            // scroll to the new last item.
                            if (!itemAtEnd && e.userID != Application.Current.Properties["UserID"].ToString())
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    NewMessages.IsVisible = true;
                                });
                            }
                            else {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    // The scroll target is read when the callback runs, which is
                                    // the last item at that moment.
                                    Chat.ScrollTo(messagesToDisplay[messagesToDisplay.Count - 1], ScrollToPosition.End, true);
                                });
                            }
                        }
                    }
                }
                else
                {
                    // An identical message is accepted again only after a pause since the last
                    // accepted message: 10 seconds for system messages and 2 seconds for the rest.
                    double seconds;
                    if (e.userID == "0")
                    {
                        // For example, the same "hi" from one user arriving 1.5 s after the last
                        // acceptance is dropped, and at 3 s it is accepted. A system message
                        // repeated after 5 s is still dropped.
                        seconds = 10;
                    }
                    else
                    {
                        seconds = 2;
                    }
                    // This uses local time (DateTime.Now), as does the timestamp set when a
                    // message is accepted.
                    if (System.DateTime.Now > lastMessageAcceptedAt.AddSeconds(seconds))
                    {
                        // From here on the steps match the first branch: store it, remember it,
                        // timestamp it, save it, then reload or append.
                        if (e.groupID == groupID)
                        {
                            group.Messages.Add(new ChatMessage() { Message = e.Message, userID = e.userID, Username = e.Username, groupID = e.groupID });
                            previousChatMessage = new ChatMessage() { Message = e.Message, userID = e.userID, Username = e.Username, groupID = e.groupID };
                            lastMessageAcceptedAt = System.DateTime.Now;
                            await App.Database.SaveMessageAsync(new ChatMessage()
                            {
                                Username = e.Username,
                                userID = e.userID,
                                Message = e.Message,
                                groupID = groupID,
                            });
                            if (group.GroupMembers.Where(u => u.User.UserID == e.userID).ToList().Count == 0)
                            {
                                if (!left)
                                {
                                    if (e.userID == "0")
                                    {
                                        systemMessage = true;
                                    }
                                    await UpdateGroupInfo();
                                }
                            }
                            else {
                                Color textColor;
                                Color color;
                                LayoutOptions alignment;
                                LayoutOptions location;
                                double leftWidht, leftheight, rightwidht, rightheight;
                                if (e.userID == Application.Current.Properties["UserID"].ToString())
                                {
                                    textColor = Color.White;
                                    color = Color.FromHex("#2f5597");
                                    alignment = LayoutOptions.End;
                                    location = LayoutOptions.End;
                                    leftWidht = 0;
                                    leftheight = 0;
                                    rightwidht = 50;
                                    rightheight = 50;
                                }
                                else {
                                    textColor = Color.Black;
                                    color = Color.White;
                                    alignment = LayoutOptions.Start;
                                    location = LayoutOptions.Start;
                                    leftWidht = 50;
                                    leftheight = 50;
                                    rightwidht = 0;
                                    rightheight = 0;
                                }
                                ImageSource imageLeftSource = null;
                                ImageSource imageRightSource = null;
                                if (e.userID == Application.Current.Properties["UserID"].ToString())
                                {
                                    // The same Single rule holds here: the sender needs exactly
                                    // one entry in userImages.
                                    imageRightSource = userImages.Where(a => a.Key == e.userID).Single().Value;
                                }
                                else {

                                    imageLeftSource = userImages.Where(a => a.Key == e.userID).Single().Value;

                                }
                                messagesToDisplay.Add(new ChatMessageToDisplay()
                                {
                                    Username = e.Username,
                                    Message = e.Message,
                                    textColor = textColor,
                                    color = color,
                                    alignment = alignment,
                                    location = location,
                                    imageLeft = imageLeftSource,
                                    imageRight = imageRightSource,
                                    widhtLeft = leftWidht,
                                    heightLeft = leftheight,
                                    widhtRight = rightwidht,
                                    heightRight = rightheight
                                });
                                // The same rule decides between showing the indicator and
                                // scrolling.
                                if (!itemAtEnd && e.userID != Application.Current.Properties["UserID"].ToString())
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        NewMessages.IsVisible = true;
                                    });
                                }
                                else {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Chat.ScrollTo(messagesToDisplay[messagesToDisplay.Count - 1], ScrollToPosition.End, true);
                                    });
                                }
                            }
                        }
                    }
                }
            }
                  
        }

        /// <summary>
        /// When the page leaves because an ad is showing (onAd is true), the group stays marked
        /// open and no Dismiss message is sent. The handlers and the ShowedAd subscription are
        /// removed in every case.
        /// </summary>
        protected override async void OnDisappearing()
        {

            if (!onAd)
            {
                // Removes the GroupOpen key that fireOnAppearing set and persists the removal to
                // storage.
                Application.Current.Properties.Remove("GroupOpen");
                await Application.Current.SavePropertiesAsync();
                // Posts "Dismiss" with an empty argument from this page to any subscribers.
                MessagingCenter.Send<Page, string>(this, "Dismiss", "");
            }
            // Stops the ShowedAd subscription made in fireOnAppearing, so the page no longer
            // tracks onAd while it is hidden.
            MessagingCenter.Unsubscribe<object, bool>(this, "ShowedAd");
            _chatServices.OnMessageReceived -= _chatServices_OnMessageReceived;
            voteServices.OnVoteRequestReceived -= VoteServices_OnVoteRequestReceived;
            voteServices.OnResultReceived -= VoteServices_OnResultReceived;
            base.OnDisappearing();
        }

        /// <summary>
        /// fireOnAppearing is async void, so OnAppearing returns before the connection and loading
        /// finish.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            fireOnAppearing();
        }

        /// <summary>
        /// Marks this group open (the push service posts no notification for the open group),
        /// listens to the chat and vote events that OnDisappearing drops, connects the hubs when
        /// online and loads the group.
        /// </summary>
        public async void fireOnAppearing()
        {
            // onAd is reset, so a later disappearance counts as leaving the group unless a
            // ShowedAd message with true arrives first.
            onAd = false;
            // The group id is stored and persisted under GroupOpen; OnDisappearing removes it.
            Application.Current.Properties["GroupOpen"] = groupID;
            await Application.Current.SavePropertiesAsync();
            MessagingCenter.Subscribe<object, bool>(this, "ShowedAd", (sender, showed) => onAd = showed);
            // Each handler is removed before it is added, so repeated calls keep exactly one
            // subscription. In C#, removing a handler that is not attached does nothing.
            _chatServices.OnMessageReceived -= _chatServices_OnMessageReceived;
            _chatServices.OnMessageReceived += _chatServices_OnMessageReceived;
            voteServices.OnVoteRequestReceived -= VoteServices_OnVoteRequestReceived;
            voteServices.OnVoteRequestReceived += VoteServices_OnVoteRequestReceived;
            voteServices.OnResultReceived -= VoteServices_OnResultReceived;
            voteServices.OnResultReceived += VoteServices_OnResultReceived;
            // When there is no connection, no services are connected and UpdateGroupInfo falls
            // back to the cache.
            if (CrossConnectivity.Current.IsConnected)
            {
                await _chatServices.Connect();
                await voteServices.Connect();
            }
            await UpdateGroupInfo();
        }

        /// <summary>
        /// A public entry to the protected OnDisappearing, so other code can run the same teardown.
        /// </summary>
        public void fireOnDisappearing()
        {
            OnDisappearing();
        }

        /// <summary>
        /// Loads the group from the backend when online and caches its dates, members, their users
        /// and its messages; offline (or when the backend fails) it is read back from that cache.
        /// Then shows the messages, the members, the group's end and the voting state.
        /// </summary>
        public async Task UpdateGroupInfo()
        {
            Group info = null;
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    // Any exception from the backend is swallowed. info stays null and the cache
                    // path below is used.
                    info = await backendManager.GetGroupInfo(groupID, 100);
                }
                catch (Exception)
                {
                }
            }
            if (info != null)
            {
                // The backend copy refreshes the cache: the group's dates, then members and users,
                // then messages.
                await App.Database.SaveGroup(new GroupToSave { groupID = info.GroupID, proposedDate = info.ProposedDate, agreedDate = info.AgreedDate });
                foreach (GroupMemberToSave saved in await App.Database.GetGroupMembers(groupID))
                {
                    // Cached members are keyed "groupID,userID", for example group "12" and user
                    // "34" give "12,34". Any cached member that the backend no longer returns is
                    // deleted.
                    if (!info.GroupMembers.Any(m => groupID + "," + m.User.UserID == saved.groupIDandUserID))
                        await App.Database.DeleteGroupMember(saved);
                }
                foreach (GroupMember member in info.GroupMembers)
                {
                    await App.Database.SaveUser(member.User);
                    await App.Database.SaveGroupMember(new GroupMemberToSave { groupIDandUserID = groupID + "," + member.User.UserID, from = member.From, to = member.To, numberOfPeople = member.NumberOfPeople, voted = member.Voted, vote = member.Vote });
                }
                // Messages are replaced wholesale, not merged, so the cache matches what the
                // backend returned.
                await App.Database.ResetMessages(groupID);
                foreach (ChatMessage message in info.Messages)
                {
                    // Each message is stamped with this group's id so that
                    // GetMessagesAsync(groupID) finds it offline.
                    message.groupID = groupID;
                    await App.Database.SaveMessageAsync(message);
                }
            }
            else
            {
                // int.Parse needs groupID to be numeric and throws otherwise.
                GroupToSave saved = await App.Database.GetGroup(int.Parse(groupID));
                // The member list starts empty and is filled from the cached member rows below.
                info = new Group { GroupID = int.Parse(groupID), GroupMembers = new List<GroupMember>(), Messages = await App.Database.GetMessagesAsync(groupID) };
                if (saved != null)
                {
                    info.ProposedDate = saved.proposedDate;
                    info.AgreedDate = saved.agreedDate;
                }
                foreach (GroupMemberToSave member in await App.Database.GetGroupMembers(groupID))
                {
                    // The user id is the text after the first comma of the key, so "12,34" gives
                    // "34".
                    User user = await App.Database.GetUser(member.groupIDandUserID.Substring(member.groupIDandUserID.IndexOf(",") + 1));
                    info.GroupMembers.Add(new GroupMember { GroupID = groupID, User = user, From = member.from, To = member.to, NumberOfPeople = member.numberOfPeople, Voted = member.voted, Vote = member.vote });
                }
            }
            // The UI changes run on the main thread and are awaited, so callers go on only after
            // the list is rebuilt.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                group = info;
                ThisUser = group.GroupMembers.FirstOrDefault(m => m.User.UserID == Application.Current.Properties["UserID"].ToString());
                // fillMemberList needs this user among at least one member (an empty cache has none).
                if (ThisUser != null)
                {
                    fillMemberList();
                    // The group's end is the latest To date among members. For example, members
                    // ending on 3 May and 10 May give 10 May.
                    DateTime end = group.GroupMembers.Max(m => m.To);
                    GroupEnd.Text = "Group open till " + ConvertNumbertoOrder(end.Day) + " " + ConvertMonthToText(end.Month);
                }
                // The shown list is rebuilt from the loaded messages, which replaces any items the
                // message handler added, and the chat list is bound to the new collection.
                messagesToDisplay = new ObservableCollection<ChatMessageToDisplay>(group.Messages.Select(ToDisplay));
                Chat.ItemsSource = messagesToDisplay;
                if (messagesToDisplay.Count > 0)
                    Chat.ScrollTo(messagesToDisplay[messagesToDisplay.Count - 1], ScrollToPosition.End, false);
                CheckVoting();
                systemMessage = false;
                // firstStart is cleared only here, so the message handler starts accepting
                // messages after the first load.
                firstStart = false;
            });
        }

        /// <summary>
        /// A stored message styled as _chatServices_OnMessageReceived styles a new one: own on the
        /// right, system ones (userID "0") centred, others on the left with their pictures.
        /// </summary>
        private ChatMessageToDisplay ToDisplay(ChatMessage message)
        {
            bool mine = message.userID == Application.Current.Properties["UserID"].ToString();
            bool system = message.userID == "0";
            // Takes the first userImages entry whose key is the sender. Its picture is used on the
            // right for the user's own messages and on the left for other members.
            ImageSource image = userImages.FirstOrDefault(i => i.Key == message.userID).Value;
            LayoutOptions side = mine ? LayoutOptions.End : system ? LayoutOptions.Center : LayoutOptions.Start;
            return new ChatMessageToDisplay
            {
                Username = message.Username,
                Message = message.Message,
                textColor = mine ? Color.White : system ? Color.Green : Color.Black,
                color = mine ? Color.FromHex("#2f5597") : system ? Color.Transparent : Color.White,
                alignment = side,
                location = side,
                imageLeft = mine || system ? null : image,
                imageRight = mine ? image : null,
                widhtLeft = mine || system ? 0 : 50,
                heightLeft = mine || system ? 0 : 50,
                widhtRight = mine ? 50 : 0,
                heightRight = mine ? 50 : 0
            };
        }

        /// <summary>
        /// Runs a chosen option: index 0 reloads the group and index 3 pulses the call-vote button
        /// until the vote ends; other indexes do nothing in the switch. In every case the options
        /// panel is then hidden and the proposal panel shown.
        /// </summary>
        public async Task optionSelected(chatOptionsSummary option)
        {
            // These fades are not awaited; the panels are hidden only after the option work
            // finishes.
            options.FadeTo(0, 200);
            optionsShadow.FadeTo(0, 200);
            // The option work runs on a worker thread so that the blocking Thread.Sleep loop does
            // not freeze the UI; the button's colour and fades are made on the main thread.
            await Task.Run(async () => { 
            switch (option.Index)
            {
                case 0:
                    //REFRESH GROUP
                    await UpdateGroupInfo();
                    break;
                case 3:
                    // The loop body runs at least once and then repeats every 200 ms plus the fade
                    // time until underVote becomes false. If no vote is active, the button pulses
                    // exactly once. The callVotePulseRunning flag stops a second pulse from
                    // overlapping one that is already running.
                    do {
                        if (callVotePulseRunning == false)
                        await Device.InvokeOnMainThreadAsync(async () =>
                        {

                            // The lighter colour stays until VoteServices_OnResultReceived sets
                            // the button back to "#2f5597".
                            callVoteButton.BackgroundColor = Color.FromHex("#4472c4");
                            callVotePulseRunning = true;
                            // The four fades are awaited one after another, so one pulse takes
                            // about 800 ms. Both views are then set back to full opacity.
                            await touchProposeButton1.FadeTo(0.5, 200);
                            await touchProposeButtonShadow.FadeTo(0.5, 200);
                            await touchProposeButton1.FadeTo(0, 200);
                            await touchProposeButtonShadow.FadeTo(0, 200);
                            touchProposeButton1.Opacity = 1;
                            touchProposeButtonShadow.Opacity = 1;
                            callVotePulseRunning = false;
                        });
                        // Thread.Sleep blocks only the worker thread that Task.Run supplies.
                        System.Threading.Thread.Sleep(200);

                    } while (underVote == true);
                    break;
            }
            });
            // Because Task.Run is awaited, for option 3 these lines run only after underVote has
            // become false. After every option the proposal panel is left showing and the vote,
            // result and vote box panels are hidden.
            options.IsVisible = false;
            optionsShadow.IsVisible = false;
            ProposeVote.IsVisible = true;
            proposeVoteShadow.IsVisible = true;
            Vote.IsVisible = false;
            VoteShadow.IsVisible = false;
            Result.IsVisible = false;
            ResultShadow.IsVisible = false;
            VoteBox.IsVisible = false;
            VoteBoxShadow.IsVisible = false;
        }
    }
}
