/*
 * The page's event handlers for a group chat: they grey out or restore the chat and option
 * controls when connectivity changes, build the member list and the booking pickers from the
 * loaded group, open and close overlay panels over a dimmed GrayLayout with fade animations, and
 * send chat messages, vote proposals, votes, leave and report requests. The handlers share the
 * partial class's state, chiefly group, attraction, ThisUser, groupID, chatOptions and the voting
 * flags hasAlreadyVoted and underVote. fillMemberList needs group, attraction and ThisUser to be
 * loaded before it is called. Reconnection runs both services' Connect calls before the group info
 * is reloaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using GroupDiscount.Services;
using Plugin.Connectivity;
using GroupDiscount.DataObjects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GroupDiscount.Dependency_Interfaces;

namespace GroupDiscount.Screens
{
    public partial class ChatScreen : ContentPage
    {
        //Connectivity Events
        private async void Current_ConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            /*
            * This method checks if connectivity changes. 
            * If connectivity changes, no connection -> Disable all buttons and chat-controls
            * If the no connection changes back to connection -> Enable buttons and chat-controls
            */

            //If there are no connecion -> Disable all controls
            if (!CrossConnectivity.Current.IsConnected)
            {
                // Control changes are posted to the main thread with BeginInvokeOnMainThread. The
                // enabled flags set here are what OptionsList_ItemTapped checks before it acts on
                // an option.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    //Send button
                    sendButton.IsEnabled = false;
                    sendButton.BackgroundColor = Color.Gray;

                    //Call Vote button
                    callVoteButton.BackgroundColor = Color.Gray;
                    callVoteButton.IsEnabled = false;

                    //Chat Editor field
                    Message.IsEnabled = false;

                    //Options
                    userDetails.color = Color.Gray;
                    leavegroup.color = Color.Gray;
                    userDetails.optionIcon = ImageSource.FromResource("GroupDiscount.Resources.myDetailsIconDisabled.png");
                    leavegroup.optionIcon = ImageSource.FromResource("GroupDiscount.Resources.leaveIconDisabled.png");
                    userDetails.enabled = false;
                    leavegroup.enabled = false;
                    // chatOptions is the same collection each time, and its items were changed in
                    // place. Assigning it again without first setting null would equal the current
                    // value and not refresh anything, so null is set first to make both lists
                    // redraw the rows.
                    optionsList.ItemsSource = null;
                    optionsList.ItemsSource = chatOptions;
                    optionsListShadow.ItemsSource = null;
                    optionsListShadow.ItemsSource = chatOptions;

                });
            }
            //If connection is back -> Enable all controls
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    //Connects to group
                    await _chatServices.Connect();
                    await voteServices.Connect();

                    //Enable chat components
                    sendButton.IsEnabled = true;
                    // Opacity is restored here although the offline branch does not change it.
                    // This covers any earlier change made elsewhere. callVoteButton is
                    // re-enabled by CheckVoting below.
                    sendButton.Opacity = 1;
                    sendButton.BackgroundColor = Color.Green;
                    Message.IsEnabled = true;

                    //Enable Options
                    userDetails.color = Color.FromHex("#2f5597");
                    leavegroup.color = Color.FromHex("#2f5597");
                    userDetails.optionIcon = ImageSource.FromResource("GroupDiscount.Resources.myDetailsIcon.png");
                    leavegroup.optionIcon = ImageSource.FromResource("GroupDiscount.Resources.leaveIcon.png");
                    userDetails.enabled = true;
                    leavegroup.enabled = true;
                    optionsList.ItemsSource = null;
                    optionsList.ItemsSource = chatOptions;
                    optionsListShadow.ItemsSource = null;
                    optionsListShadow.ItemsSource = chatOptions;

                    //Updates group information
                    await UpdateGroupInfo();
                    CheckVoting();
                });
            }
        }


        //Methods for chatting
        private void Message_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The shadow editor gets the same text, so its size and content keep pace with Message
            // as it grows.
            MessageShadow.Text = Message.Text;
        }

        private void CloseKeyboard_Tapped(object sender, EventArgs e)
        {
            // The string "close" is sent as the sender under the "HideKeyboard" message, and
            // subscribers elsewhere handle it. Nothing is done to the keyboard directly here.
            MessagingCenter.Send("close", "HideKeyboard");
        }



        //Attraction Infomation Events
        private void WebsiteButton_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://" + attraction.Website));
        }



        //Method responsible for filling member list
        public void fillMemberList()
        {
            // The whole summary is built off the lists and only handed to them later, inside the
            // main-thread block.
            var summary = new ObservableCollection<MembersSummary>();
            // userImages is cleared so that repeated calls do not stack duplicate entries. It gets
            // one pair per member, keyed by UserID.
            userImages.Clear();

            foreach (GroupMember member in group.GroupMembers)
            {
                // FromStream takes a factory, so a new MemoryStream over ProfileImage is created
                // each time the image is loaded, not once.
                userImages.Add(new KeyValuePair<string, ImageSource>(member.User.UserID, ImageSource.FromStream(() => new MemoryStream(member.User.ProfileImage))));

                //Check if user is this user.
                bool checkMe = true;
                // The current user is found by matching the UserID stored in
                // Application.Current.Properties. Only that member's row gets visible set to
                // false.
                if (member.User.UserID == Application.Current.Properties["UserID"].ToString())
                    checkMe = false;

                //Add member to group member list
                summary.Add(new MembersSummary
                {
                    memberName = member.User.Name,
                    memberNumber = "Representing " + member.NumberOfPeople + " people",
                    memberDates = "Available from " + ConvertNumbertoOrder(member.From.Day) + " " + ConvertMonthToText(member.From.Month) + " to " + ConvertNumbertoOrder(member.To.Day) + " " + ConvertMonthToText(member.To.Month),
                    memberImage = ImageSource.FromStream(() => new MemoryStream(member.User.ProfileImage)),
                    userid = member.User.UserID,
                    visible = checkMe

                });
            }


            Device.BeginInvokeOnMainThread(() =>
            {
                membersList.ItemsSource = summary;
                membersListShadow.ItemsSource = summary;

                //Number of people Picker
                List<int> groupmember = new List<int>();
                // The picker offers 0 through attraction.MinimumNumber inclusive. A MinimumNumber
                // of 5 gives the six choices 0 to 5.
                for (int i = 0; i < attraction.MinimumNumber + 1; i++)
                {
                    groupmember.Add(i);
                }

                NumberOfPeople.ItemsSource = groupmember;
                // The current count is selected before the handler below is attached, so this
                // first selection does not run it.
                NumberOfPeople.SelectedItem = ThisUser.NumberOfPeople;
                NumberOfPeople.SelectedIndexChanged += NumberOfPeople_SelectedIndexChanged;

                //Start date Picker
                StartDate.Date = ThisUser.From;
                // Seeding from the first member requires the group to have at least one member.
                DateTime fromDate = group.GroupMembers[0].From.Date;
                DateTime toDate = group.GroupMembers[0].To.Date;

                // These two loops find the earliest From and the latest To across all members. For
                // example, members available 5–12 and 8–20 give a range of 5 to 20.
                foreach (GroupMember grp in group.GroupMembers)
                {
                    if (grp.From < fromDate)
                    {
                        fromDate = grp.From;
                    }
                }

                foreach (GroupMember grp in group.GroupMembers)
                {
                    if (grp.To > toDate)
                    {
                        toDate = grp.To;
                    }
                }

                StartDate.MinimumDate = fromDate.Date;
                // The latest start is one day before the group's latest end, so an end date at
                // least one day later still fits. With the range 5 to 20, starts run from 5 to 19.
                StartDate.MaximumDate = toDate.Date - TimeSpan.FromDays(1);

                // Each new start limits the end date to between 1 and 14 days after it. For
                // example, a start of the 10th allows ends from the 11th to the 24th. When the
                // start moves forward, the maximum is raised before the minimum, for the same
                // reason as the case noted below.
                StartDate.DateSelected += (object sender, DateChangedEventArgs e) =>
                {
                    // A start moved back lowers the minimum first, so it never lies above the new maximum.
                    if (e.NewDate < e.OldDate)
                        EndDate.MinimumDate = e.NewDate.AddDays(1);
                    EndDate.MaximumDate = e.NewDate.AddDays(14);
                    EndDate.MinimumDate = e.NewDate.AddDays(1);
                };


                //End date Picker
                EndDate.Date = ThisUser.To;
                // The group's latest To caps the end date until a start is picked, after which the
                // start-plus-14 rule replaces it.
                EndDate.MaximumDate = toDate;

            });

        }

        /// <summary>
        /// Any count other than 0 enables ConfirmButton. A null selection leaves the button as it
        /// was.
        /// </summary>
        private void NumberOfPeople_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (NumberOfPeople.SelectedItem != null)
            {
                if (NumberOfPeople.SelectedItem.ToString() != "0")
                {
                    ConfirmButton.IsEnabled = true;
                }
                else
                {
                    ConfirmButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// This handler checks the last character of the new text. Typing "12a" fails to parse "a",
        /// so the entry reverts to "12". Cleared text is accepted and then disables ConfirmButton.
        /// </summary>
        private void NumberOfPeople_TextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            var text = e.NewTextValue;
            bool isValid = text == null || text.Length == 0 || int.TryParse(text.Substring(text.Length - 1), out _);
            if (!isValid)
            {
                entry.Text = e.OldTextValue;
            }

            if (entry.Text != "")
            {
                ConfirmButton.IsEnabled = true;
            }
            else
            {
                ConfirmButton.IsEnabled = false;
            }
        }



        //Date and Time converter methods
        public string ConvertNumbertoOrder(int number)
        {
            // Gives the ordinal for a day of the month. Only 1, 2, 3, 21, 22, 23 and 31 get
            // special suffixes, and every other number gets "th", so 11 gives "11th" and 4 gives
            // "4th".
            string returnString = "";

            switch (number)
            {
                case 1:
                    returnString = "1st";
                    break;
                case 2:
                    returnString = "2nd";
                    break;
                case 3:
                    returnString = "3rd";
                    break;
                case 21:
                    returnString = "21st";
                    break;
                case 22:
                    returnString = "22nd";
                    break;
                case 23:
                    returnString = "23rd";
                    break;
                case 31:
                    returnString = "31st";
                    break;
                default:
                    returnString = number + "th";
                    break;
            }

            return returnString;
        }

        /// <summary>
        /// Maps months 1 to 12 to their English names. Any other value falls through the switch and
        /// returns an empty string.
        /// </summary>
        public string ConvertMonthToText(int month)
        {
            string returnString = "";

            switch (month)
            {
                case 1:
                    returnString = "January";
                    break;
                case 2:
                    returnString = "February";
                    break;
                case 3:
                    returnString = "March";
                    break;
                case 4:
                    returnString = "April";
                    break;
                case 5:
                    returnString = "May";
                    break;
                case 6:
                    returnString = "June";
                    break;
                case 7:
                    returnString = "July";
                    break;
                case 8:
                    returnString = "August";
                    break;

                case 9:
                    returnString = "September";
                    break;

                case 10:
                    returnString = "October";
                    break;

                case 11:
                    returnString = "November";
                    break;

                case 12:
                    returnString = "December";
                    break;

            }

            return returnString;
        }



        //On Tap/Click methods
        private async void OptionsTapped_Tapped(object sender, EventArgs e)
        {
            // Opening sets the menu visible before the fade, so the animation can be seen. Closing
            // awaits the shadow's fade before hiding both.
            if (options.IsVisible == false)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    options.IsVisible = true;
                    optionsShadow.IsVisible = true;
                    options.FadeTo(1, 200);
                    optionsShadow.FadeTo(0.5, 200);
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {

                    options.FadeTo(0, 200);
                    await optionsShadow.FadeTo(0, 200);
                    options.IsVisible = false;
                    optionsShadow.IsVisible = false;
                });
            }
        }

        /// <summary>
        /// This has the same behaviour as WebsiteButton_Clicked, for the tappable link in the
        /// panel.
        /// </summary>
        private void OpenSite_Tapped(Object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://" + attraction.Website));

        }

        private async void RemoveAttractionInfo_Tapped(object sender, EventArgs e)
        {
            // The handler acts only while the attraction panel is showing. It stops the banner ad
            // started when the panel opened.
            if (AttractionInfo.IsVisible == true)
            {
                GrayLayout.FadeTo(0, 200);
                AttractionRegistration.FadeTo(0, 200);
                AttractionRegistrationShadow.FadeTo(0, 200);
                // The shadow and panel fades are awaited one after the other, while the other
                // fades run alongside them.
                await AttractionInfoShadow.FadeTo(0, 100);
                await AttractionInfo.FadeTo(0, 200);

                // The zero-length translations move both views back to their origin, so the next
                // opening starts in place.
                AttractionInfo.TranslateTo(0, 0, 0);
                AttractionInfoShadow.TranslateTo(0, 0, 0);

                AttractionInfo.IsVisible = false;
                AttractionBanner.StopAd();
                AttractionInfoShadow.IsVisible = false;
                AttractionRegistration.IsVisible = false;
                AttractionRegistrationShadow.IsVisible = false;
                GrayLayout.IsVisible = false;
            }
        }

        /// <summary>
        /// Closes every overlay at once and resets the vote box's contents to the proposal view,
        /// with ProposeVote shown and Vote and Result hidden, while the box itself is hidden.
        /// </summary>
        private async void RemoveDialog_Tapped(object sender, EventArgs e)
        {
            members.FadeTo(0, 200);
            membersShadow.FadeTo(0, 200);
            VoteBoxShadow.FadeTo(0, 200);
            VoteBox.FadeTo(0, 200);
            AttractionInfoShadow.FadeTo(0, 100);
            AttractionInfo.FadeTo(0, 200);
            AttractionRegistration.FadeTo(0, 200);
            AttractionInfo.FadeTo(0, 200);
            AttractionInfoShadow.FadeTo(0, 200);
            AttractionRegistrationShadow.FadeTo(0, 200);
            LeaveGroup.FadeTo(0, 200);
            LeaveGroupShadow.FadeTo(0, 200);


            // All fades start together, and awaiting the 200 ms gray-layer fade waits out the
            // others of the same length before visibility is switched off.
            await GrayLayout.FadeTo(0, 200);


            membersShadow.IsVisible = false;
            members.IsVisible = false;
            AttractionInfo.IsVisible = false;
            AttractionInfoShadow.IsVisible = false;
            AttractionBanner.StopAd();
            GrayLayout.IsVisible = false;

            ProposeVote.IsVisible = true;
            proposeVoteShadow.IsVisible = true;

            Vote.IsVisible = false;
            VoteShadow.IsVisible = false;
            Result.IsVisible = false;
            ResultShadow.IsVisible = false;
            VoteBox.IsVisible = false;
            VoteBoxShadow.IsVisible = false;

            AttractionRegistration.IsVisible = false;
            AttractionRegistrationShadow.IsVisible = false;

            LeaveGroup.IsVisible = false;
            LeaveGroupShadow.IsVisible = false;


        }

        private void CallVoteTap_Tapped(object sender, EventArgs e)
        {
            // After this member has voted, tapping does nothing until hasAlreadyVoted is cleared.
            // underVote chooses between proposing a vote and casting one.
            if (!hasAlreadyVoted)
            {
                //No current vote on this group --- display Propose Vote
                if (underVote == false)
                {
                    GrayLayout.IsVisible = true;
                    VoteBox.IsVisible = true;
                    VoteBoxShadow.IsVisible = true;
                    ProposeVote.IsVisible = true;
                    proposeVoteShadow.IsVisible = true;
                    Vote.IsVisible = false;
                    VoteShadow.IsVisible = false;
                    Result.IsVisible = false;
                    ResultShadow.IsVisible = false;
                    // This follows the same opacity pattern as the other panels: the gray layer
                    // goes to 0.7, the panel to 1 and the shadow to 0.5.
                    GrayLayout.FadeTo(0.7, 200);
                    VoteBox.FadeTo(1, 200);
                    VoteBoxShadow.FadeTo(0.5, 200);
                }
                //A vote is going on -- display Cast Vote
                else
                {
                    GrayLayout.IsVisible = true;
                    VoteBox.IsVisible = true;
                    VoteBoxShadow.IsVisible = true;
                    ProposeVote.IsVisible = false;
                    proposeVoteShadow.IsVisible = false;
                    Vote.IsVisible = true;
                    VoteShadow.IsVisible = true;
                    Result.IsVisible = false;
                    ResultShadow.IsVisible = false;
                    GrayLayout.FadeTo(0.7, 200);
                    VoteBox.FadeTo(1, 200);
                    VoteBoxShadow.FadeTo(0.5, 200);
                }
            }

        }

        /// <summary>
        /// The arrow animation finishes before the header is hidden and the page is popped.
        /// Unsubscribing ConnectivityChanged stops the popped page from reacting to later network
        /// changes.
        /// </summary>
        private async void BackArrow_Tapped(object sender, EventArgs e)
        {
            //Animate arrow
            await Arrow.ScaleTo(0.85, 200, Easing.BounceOut);


            //Clean up elements
            AttractionName.IsVisible = false;
            AttractionImage.IsVisible = false;
            options.IsVisible = false;
            GroupEnd.IsVisible = false;
            optionsButton.IsVisible = false;
            Arrow.IsVisible = false;

            //Unsub from changes in connectivity
            CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;

            //Return
            await Navigation.PopAsync();
        }

        /// <summary>
        /// The shadow and button shrink together, and only the button's 200 ms shrink is awaited.
        /// Both then grow back without waiting.
        /// </summary>
        private async void SendGesture_Tapped(object sender, System.EventArgs e)
        {
            //Animate button
            sendButtonShadow.ScaleTo(0.6, 200, Easing.BounceOut);
            await sendButton.ScaleTo(0.85, 200, Easing.BounceOut);
            sendButtonShadow.ScaleTo(1, 200, Easing.BounceIn);
            sendButton.ScaleTo(1, 200, Easing.BounceIn);

            //Create message
            ChatMessage msg = new ChatMessage();
            // The text is captured into the message before the field is cleared below.
            msg.Message = Message.Text;
            msg.Username = Application.Current.Properties["Name"].ToString();

            //Reset send field
            Message.Text = "";

            //Send message to SignalR
            await _chatServices.Send(msg, groupID, Application.Current.Properties["UserID"].ToString());

            // An interstitial is shown on the first send, when the timer is not yet running. After
            // that, another is shown only once more than two minutes have passed. Reset stops and
            // zeroes the timer, and Start restarts it.
            if (!AdTimer.IsRunning || AdTimer.Elapsed > TimeSpan.FromMinutes(2))
            {
                DependencyService.Get<Interstitials>().DisplayInterstitial(1);
                AdTimer.Reset();
                AdTimer.Start();
            }
        }

        private async void OptionsList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Clearing SelectedItem stops the tapped row from staying highlighted.
            var option = (chatOptionsSummary)e.Item;
            ((ListView)sender).SelectedItem = null;
            // Options greyed while offline do nothing.
            if (!option.enabled)
                return;
            // optionSelected is awaited before any panel opens.
            await optionSelected(option);
            // The panel is chosen by the option's position in chatOptions: 0 is attraction info,
            // which also starts the banner with the name, address and city, 1 is members and 2 is
            // registration. Any other index keeps the LeaveGroup defaults.
            View panel = LeaveGroup, shadow = LeaveGroupShadow;
            switch (chatOptions.IndexOf(option))
            {
                case 0:
                    panel = AttractionInfo;
                    shadow = AttractionInfoShadow;
                    AttractionBanner.StartAd(new[] { attraction.Name, attraction.Address, attraction.City });
                    break;
                case 1:
                    panel = members;
                    shadow = membersShadow;
                    break;
                case 2:
                    panel = AttractionRegistration;
                    shadow = AttractionRegistrationShadow;
                    break;
            }
            GrayLayout.IsVisible = true;
            panel.IsVisible = true;
            shadow.IsVisible = true;
            GrayLayout.FadeTo(0.7, 200);
            shadow.FadeTo(0.5, 200);
            await panel.FadeTo(1, 200);
        }

        /// <summary>
        /// The proposed moment is the picked date at midnight plus the picked time of day. For
        /// example, a date plus 18:30 gives that day at 18:30.
        /// </summary>
        private async void ProposeButton_Clicked(object sender, EventArgs e)
        {
            // The box stays open: the proposal comes back to every member, this one too, as the
            // vote request that turns it into the question.
            await voteServices.SendProposal(new Vote
            {
                userName = Application.Current.Properties["Name"].ToString(),
                userID = Application.Current.Properties["UserID"].ToString(),
                groupID = groupID,
                proposedDate = ProposedDate.Date + ProposedTime.Time
            });
        }

        private async void VoteAnswer_Tapped(object sender, EventArgs e)
        {
            // One vote per member: further requests are ignored and the call-vote button stays
            // grey until the result clears hasAlreadyVoted. The box is hidden at once, so a result
            // arriving soon after is not hidden by a fade still running.
            hasAlreadyVoted = true;
            ThisUser.Voted = true;
            callVoteButton.BackgroundColor = Color.Gray;
            VoteBox.IsVisible = false;
            VoteBoxShadow.IsVisible = false;
            GrayLayout.IsVisible = false;
            // The vote is 1 when the tapped sender is yesImage and 0 for any other sender.
            await voteServices.SendVote(new Vote { userID = Application.Current.Properties["UserID"].ToString(), groupID = groupID, vote = sender == yesImage ? 1 : 0 });
        }

        /// <summary>
        /// Runs in order: the backend removal, leaving both the chat and vote groups, clearing the
        /// view, and then the back-arrow path, which unsubscribes from connectivity changes and
        /// pops the page.
        /// </summary>
        private async void LeaveButton_Clicked(object sender, EventArgs e)
        {
            // left stops the system message about this leave from reloading the group.
            left = true;
            await backendManager.removeUserFromGroup(attraction.AttractionID.ToString(), ThisUser.From, ThisUser.To, groupID);
            await _chatServices.RemoveGroup(groupID);
            await voteServices.RemoveGroup(groupID);
            RemoveAllFromView();
            BackArrow_Tapped(Arrow, EventArgs.Empty);
        }

        // The Report button of a member row (MemberRowTemplate); the row's user id rides on the button's ClassId.
        private void Button_Clicked(object sender, EventArgs e)
        {
            // ClassId carries the row's user id. First throws if no member in group has that id.
            string userID = ((Button)sender).ClassId;
            DependencyService.Get<IReportUser>().SendEmail(userID, group.GroupMembers.First(m => m.User.UserID == userID).User.Name, groupID);
        }
    }
}
