/*
 * A chat page for one group at one attraction. The constructor fills the attraction details
 * (image, prices, map pin, description), builds the options menu, attaches tap handlers and
 * subscribes to connectivity changes and "AdEvent" messages. CheckVoting reads the group's
 * proposed and agreed dates and either opens the vote dialog or shows the meeting status. Both
 * CheckVoting and the ConfirmButton handler read the group and ThisUser fields. Overlays are
 * closed through RemoveAllFromView, which the back button calls before it lets the page be popped.
 */
using System;
using GroupDiscount.DataObjects;
using GroupDiscount.DataManagers;
using System.Diagnostics;
using System.Collections.Generic;
using Xamarin.Forms;
using GroupDiscount.Dependency_Interfaces;
using Plugin.Connectivity;
using Xamarin.Forms.Maps;
using GroupDiscount.Services;
using System.Collections.ObjectModel;
using FFImageLoading;
using FFImageLoading.Transformations;
using Xamarin.Essentials;
using System.IO;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace GroupDiscount.Screens
{
    public partial class ChatScreen : ContentPage
    {
            /// <summary>
            /// Does nothing while group is null. Otherwise it shows one of three outcomes: a vote
            /// on a future proposed date, a future agreed meeting, or a status saying no date is
            /// set.
            /// </summary>
            public void CheckVoting()
            {
                if (group != null)
                {
                    // A proposed date counts as a live vote only when its date differs from
                    // default(DateTime)'s date (1 January of year 1) and it is later than now. The
                    // stored value is compared with DateTime.Now as is, while the text below uses
                    // ToLocalTime.
                    if (group.ProposedDate.Date != new DateTime().Date && group.ProposedDate.CompareTo(DateTime.Now) > 0)
                    {
                        VotingStatus.Text = "Voting in progress....";
                      
                        // underVote is set to true here and is not cleared anywhere in this
                        // method.
                        underVote = true;
                        // Only a member who has not voted gets the vote dialog. A member who has
                        // voted gets the grayed button in the else branch instead.
                        if (!ThisUser.Voted)
                        {
                            // Minutes are padded by hand. For 14:05, Minutes is 5, so the else
                            // branch builds "14:05" instead of "14:5". Hours are never padded, so
                            // 9:30 shows as "9:30".
                            if (group.ProposedDate.ToLocalTime().Minute > 9)
                            {
                                VoteText.Text = "Do you agree to meet on " + group.ProposedDate.ToLocalTime().Date.ToString("dd/MM/yyyy") + " at " + group.ProposedDate.ToLocalTime().TimeOfDay.Hours + ":" + group.ProposedDate.ToLocalTime().TimeOfDay.Minutes + " ?";
                                ProposedVoteShadowText.Text = "Do you agree to meet on " + group.ProposedDate.ToLocalTime().Date.ToString("dd/MM/yyyy") + " at " + group.ProposedDate.ToLocalTime().TimeOfDay.Hours + ":" + group.ProposedDate.ToLocalTime().TimeOfDay.Minutes + " ?";

                            }
                            else
                            {
                                VoteText.Text = "Do you agree to meet on " + group.ProposedDate.ToLocalTime().Date.ToString("dd/MM/yyyy") + " at " + group.ProposedDate.ToLocalTime().TimeOfDay.Hours + ":0" + group.ProposedDate.ToLocalTime().TimeOfDay.Minutes + " ?";
                                ProposedVoteShadowText.Text = "Do you agree to meet on " + group.ProposedDate.ToLocalTime().Date.ToString("dd/MM/yyyy") + " at " + group.ProposedDate.ToLocalTime().TimeOfDay.Hours + ":0" + group.ProposedDate.ToLocalTime().TimeOfDay.Minutes + " ?";

                            }
                            // Inside VoteBox only the Vote panel is shown, and ProposeVote and
                            // Result are hidden. Each panel has a shadow copy that is kept in step
                            // with it.
                            Vote.IsVisible = true;
                            VoteShadow.IsVisible = true;
                            ProposeVote.IsVisible = false;
                            proposeVoteShadow.IsVisible = false;
                            Result.IsVisible = false;
                            ResultShadow.IsVisible = false;
                            GrayLayout.IsVisible = true;
                            VoteBox.IsVisible = true;
                            VoteBoxShadow.IsVisible = true;
                            // The three fades are not awaited, so they run together. The gray
                            // backdrop settles at 0.7 opacity and the shadow at 0.5.
                            GrayLayout.FadeTo(.7, 200);
                            VoteBox.FadeTo(1, 200);
                            VoteBoxShadow.FadeTo(.5, 200);
                        }
                        else
                        {
                            // The button only turns gray here; IsEnabled is left as it is.
                            // hasAlreadyVoted records the state for other handlers.
                            hasAlreadyVoted = true;
                            callVoteButton.BackgroundColor = Color.Gray;
                        }
                    }
                    else
                    {
                        // With no live vote, a future AgreedDate is shown as the meeting time,
                        // using the same minute padding as above. A past or default date falls
                        // back to the "not agreed" text.
                        if (group.AgreedDate.CompareTo(DateTime.Now) > 0)
                        {
                            if (group.AgreedDate.ToLocalTime().TimeOfDay.Minutes > 9)
                            {
                                VotingStatus.Text = "Meeting on " + group.AgreedDate.ToLocalTime().ToString("dd/MM/yyyy") + " at " + group.AgreedDate.ToLocalTime().TimeOfDay.Hours + ":" + group.AgreedDate.ToLocalTime().TimeOfDay.Minutes + "!";

                            }
                            else
                            {
                                VotingStatus.Text = "Meeting on " + group.AgreedDate.ToLocalTime().ToString("dd/MM/yyyy") + " at " + group.AgreedDate.ToLocalTime().TimeOfDay.Hours + ":0" + group.AgreedDate.ToLocalTime().TimeOfDay.Minutes + "!";

                            }
                        }
                        else
                        {
                            VotingStatus.Text = "No date or time agreed yet.";
                        }
                        // Without a live vote, calling a vote is always enabled again and the
                        // button gets its normal blue back.
                        callVoteButton.IsEnabled = true;
                        callVoteButton.BackgroundColor = Color.FromHex("#2f5597");
                    }
                }
            }
            /// <summary>
            /// If any overlay is open, the back press only closes the overlays and returns true, so
            /// the page stays on the stack.
            /// </summary>
            protected override bool OnBackButtonPressed()
            {
                if (VoteBox.IsVisible || AttractionInfo.IsVisible || LeaveGroup.IsVisible || members.IsVisible || AttractionRegistration.IsVisible)
                {
                    RemoveAllFromView();
                    return true;
                }
                else
                {
                    // When the page is really leaving, the header elements are hidden. The
                    // connectivity handler added in the constructor is also removed, so that the
                    // shared CrossConnectivity instance stops calling back into this page.
                    AttractionName.IsVisible = false;
                    AttractionImage.IsVisible = false;
                    options.IsVisible = false;
                    optionsShadow.IsVisible = false;
                    GroupEnd.IsVisible = false;
                    optionsButton.IsVisible = false;
                    Arrow.IsVisible = false;
                    CrossConnectivity.Current.ConnectivityChanged -= Current_ConnectivityChanged;
                    return base.OnBackButtonPressed();
                }

            }
        /// <summary>
        /// async void, so callers cannot await it. All fades start together and only the gray
        /// backdrop's fade is awaited, so the views are hidden only after about 200 ms.
        /// </summary>
        public async void RemoveAllFromView()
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
            await GrayLayout.FadeTo(0, 200);
            membersShadow.IsVisible = false;
            members.IsVisible = false;
            AttractionInfo.IsVisible = false;
            AttractionInfoShadow.IsVisible = false;
            // The ad banner belongs to the attraction info overlay, so it is stopped whenever that
            // overlay is dismissed.
            AttractionBanner.StopAd();
            GrayLayout.IsVisible = false;
            // The VoteBox's inner panels are reset to the "propose" state, so the next plain
            // opening of the box shows the proposal form unless CheckVoting switches it to Vote.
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
        /// <summary>
        /// Page state. group and ThisUser are read by CheckVoting and the ConfirmButton handler,
        /// and both hold null until they are assigned.
        /// </summary>
        ObservableCollection<ChatMessageToDisplay> messagesToDisplay = new ObservableCollection<ChatMessageToDisplay>();
            BackendManager backendManager = BackendManager.DefaultManager;
            List<KeyValuePair<string, ImageSource>> userImages  = new List<KeyValuePair<string, ImageSource>>();
            bool itemAtEnd = true;
            bool firstStart = true;
            Stopwatch AdTimer = new Stopwatch();
            ChatMessage previousChatMessage = new ChatMessage();
            public string groupID;
            Attraction attraction;
            Group group;
            GroupMember ThisUser;
            ChatServices _chatServices;
            VoteServices voteServices;
            List<chatOptionsSummary> chatOptions;
            chatOptionsSummary userDetails, leavegroup;
            /// <summary>
            /// underVote and hasAlreadyVoted are set by CheckVoting.
            /// </summary>
            bool underVote, hasAlreadyVoted, left, systemMessage, onAd, callVotePulseRunning;
            DateTime lastMessageAcceptedAt;
            Xamarin.Forms.Maps.Map AddressMap;
            Pin pin;
            /// <summary>
            /// attraction must be non-null, because its Name, Address, City and other fields are
            /// read straight away. The image lambdas wrap attraction.Image in a MemoryStream, and
            /// that constructor throws on a null array.
            /// </summary>
            public ChatScreen(string groupID, Attraction attraction)
                {
                    InitializeComponent();
                        // Keeps the page's content inside the iOS screen insets, such as the notch
                        // and home indicator.
                        On<iOS>().SetUseSafeArea(true);

                        this.groupID = groupID;
                        this.attraction = attraction;

                        Chat.BackgroundColor = Color.FromRgb(255, 196, 9);
                    GroupEnd.Text = "Group open till";
                var messageGestureSender = new TapGestureRecognizer() ;
                messageGestureSender.Tapped += SendGesture_Tapped;

                WebsiteButton.Clicked += WebsiteButton_Clicked;
                sendButton.GestureRecognizers.Add(messageGestureSender);

                var removeAttractionInfo = new TapGestureRecognizer();
                removeAttractionInfo.Tapped += RemoveAttractionInfo_Tapped;
                // The interstitial is requested with the attraction's name, address and city as
                // keywords.
                DependencyService.Get<Interstitials>().LoadInterstitialWithKeyword(1, new[] { attraction.Name, attraction.Address, attraction.City });
                Message.TextChanged += Message_TextChanged;
                var closeKeyBoard = new TapGestureRecognizer();
                closeKeyBoard.Tapped += CloseKeyboard_Tapped ;
                Chat.GestureRecognizers.Add(closeKeyBoard);
                // RaiseChild moves a view to the top of the z-order. The order matters:
                // optionsShadow is raised before options (see below), so the menu draws above its
                // own shadow.
                ChatLayout.RaiseChild(BuyTicketsLayout);
                AttractionInfo.GestureRecognizers.Add(removeAttractionInfo);
                double Width = DeviceDisplay.MainDisplayInfo.Width;
               
                voteServices = App.VoteService;
                _chatServices = App.ChatService;
                AttractionName.Text = attraction.Name;
                yesImage.Source = ImageSource.FromResource("GroupDiscount.Resources.yes.png");
                yesImageShadow.Source = ImageSource.FromResource("GroupDiscount.Resources.yes.png");
                noImage.Source = ImageSource.FromResource("GroupDiscount.Resources.no.png");
                noImageShadow.Source = ImageSource.FromResource("GroupDiscount.Resources.no.png");
                 // "Attraction Details" and "Member List" are always enabled. "Update My Details"
                 // and "Leave Group" depend on connectivity at the moment the page is built.
                 chatOptions = new List<chatOptionsSummary>();
                chatOptions.Add(new chatOptionsSummary { optionIcon = ImageSource.FromResource("GroupDiscount.Resources.attractionIcon.png"), optionText = "Attraction Details",color = Color.FromHex("#2f5597"),enabled=true});
                chatOptions.Add(new chatOptionsSummary { optionIcon = ImageSource.FromResource("GroupDiscount.Resources.groupIcon.png"), optionText = "Member List", color = Color.FromHex("#2f5597"),enabled = true});
                userDetails = new chatOptionsSummary { optionIcon = ImageSource.FromResource("GroupDiscount.Resources.myDetailsIcon.png"), optionText = "Update My Details", color = Color.FromHex("#2f5597"),enabled =true };
                leavegroup = new chatOptionsSummary { optionIcon = ImageSource.FromResource("GroupDiscount.Resources.leaveIcon.png"), optionText = "Leave Group", color = Color.FromHex("#2f5597"), enabled = true };
                // When offline at construction, the two network-bound options get gray colour,
                // disabled icons and enabled = false. The later connectivity handler is the only
                // other place this could change.
                if(!CrossConnectivity.Current.IsConnected)
                {
                    userDetails.color = Color.Gray;
                    leavegroup.color = Color.Gray;
                    userDetails.enabled = false;
                    leavegroup.enabled = false;
                    userDetails.optionIcon = ImageSource.FromResource("GroupDiscount.Resources.myDetailsIconDisabled.png");
                    leavegroup.optionIcon = ImageSource.FromResource("GroupDiscount.Resources.leaveIconDisabled.png");
                }
                chatOptions.Add(userDetails);
                chatOptions.Add(leavegroup);
                // The menu and its shadow are bound to the same list instance, so they always list
                // the same items in the same order.
                optionsList.ItemsSource = chatOptions;
                optionsListShadow.ItemsSource = chatOptions;
                ChatLayout.RaiseChild(optionsShadow);
                ChatLayout.RaiseChild(options);
                // FromStream takes a factory, so a fresh MemoryStream over the byte array is made
                // on each load and the image can be decoded again. The same source is assigned
                // again further down.
                AttractionDetailImage.Source = ImageSource.FromStream(() => new MemoryStream(attraction.Image));
                AttractionDetailName.Text = attraction.Name;
               
                // Commas become dots so that prices read the same in every culture. For example, a
                // price of 12.5 under a comma-decimal culture gives "12,5" from ToString, which
                // becomes "£12.5".
                Prices.Text = "Single: £" + attraction.NormalPrice.ToString().Replace(',', '.') + "   |   Group: £" + attraction.GroupPrice.ToString().Replace(',', '.');

                Position p = new Position(attraction.Latitude, attraction.Longitude);
                AddressMap = new Xamarin.Forms.Maps.Map();
                MapLayout.Children.Add(AddressMap);
                // The All flags make the bounds proportional: centred at (0.5, 0.5) and sized 1 by
                // 1, so the map fills MapLayout.
                AbsoluteLayout.SetLayoutFlags(AddressMap, AbsoluteLayoutFlags.All);
                AbsoluteLayout.SetLayoutBounds(AddressMap, new Rectangle(0.5, 0.5, 1, 1));

                MapSpan map = null;
                // A zero latitude or a zero longitude is treated as "no location": the map keeps
                // its default region and gets no pin. This also excludes real points on the
                // equator or the prime meridian.
                if (p.Latitude != 0 && p.Longitude != 0)
                {
                    // The view is centred on the attraction with a 2 km radius.
                    map = MapSpan.FromCenterAndRadius(p, Distance.FromKilometers(2));
                }

                if (map != null)
                {
                    // Pins are cleared first so that the map holds only this attraction's pin.
                    AddressMap.Pins.Clear();
                    pin = new Pin()
                    {
                        Type = PinType.Place,
                        Position = p,
                        Label = attraction.Name,
                        Address = attraction.Address
                    };

                    AddressMap.MoveToRegion(map);
                    AddressMap.Pins.Add(pin);
                }
                Description.Text = attraction.Description;
                DescriptionShadow.Text = attraction.Description;
                AttractionDetailImage.Source = ImageSource.FromStream(() => new MemoryStream(attraction.Image));
                AttractionImage.Source = ImageSource.FromStream(() => new MemoryStream(attraction.Image));
                // The navigation bar's back button is hidden. The Arrow view's tap handler stands
                // in for it.
                Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
                var backArrow = new TapGestureRecognizer();
                backArrow.Tapped += BackArrow_Tapped;
                Arrow.GestureRecognizers.Add(backArrow);

            var optionsTap = new TapGestureRecognizer();
            optionsTap.Tapped += OptionsTapped_Tapped;
            optionsButton.GestureRecognizers.Add(optionsTap);
           
                // For booth sales the online link is hidden and the booth text is centred.
                // Otherwise the online link gets a tap that opens the site.
                if (attraction.CanBuyAtBooth)
                {
                    BuyTicketsAtBooth.Text = "Group tickets can be bought on site.";
                    BuyTicketsOnline.IsVisible = false;
                    BuyTicketsAtBooth.HorizontalOptions = LayoutOptions.CenterAndExpand;
                }
                else
                {
                    BuyTicketsAtBooth.Text = "Please buy your Group Tickets in advance ";
                    var gotToSite = new TapGestureRecognizer();
                    gotToSite.Tapped += OpenSite_Tapped;
                    BuyTicketsOnline.GestureRecognizers.Add(gotToSite);
                }
                // The date picker cannot go earlier than today, and the time picker starts at the
                // current time.
                ProposedDate.MinimumDate = DateTime.Now;
                ProposedTime.Time = DateTime.Now.TimeOfDay;
                        

                Title = attraction.Name;

                var callVoteTap = new TapGestureRecognizer();
                callVoteTap.Tapped += CallVoteTap_Tapped;
                callVoteButton.GestureRecognizers.Add(callVoteTap);

                var removeDialog = new TapGestureRecognizer();
                removeDialog.Tapped += RemoveDialog_Tapped;
                GrayLayout.GestureRecognizers.Add(removeDialog);
                // This subscription is removed only in OnBackButtonPressed's leaving branch.
                CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

            // The backend call sends the member's current ThisUser.From and ThisUser.To together
            // with the newly picked count and dates. ThisUser is overwritten only afterwards.
            // NumberOfPeople must have a selection and ThisUser must be set, or the handler throws
            // before anything is sent.
            ConfirmButton.Clicked += async (sender, e) =>
            {
                await this.backendManager.updateUserInterestWithGroup(attraction.AttractionID.ToString(), ThisUser.From, ThisUser.To, NumberOfPeople.SelectedItem.ToString(), StartDate.Date, EndDate.Date, groupID);
                AttractionRegistration.FadeTo(0, 200);
                AttractionInfo.FadeTo(0, 200);
                AttractionInfoShadow.FadeTo(0, 200);
                AttractionRegistrationShadow.FadeTo(0, 200);
               
                await GrayLayout.FadeTo(0, 200);
                GrayLayout.IsVisible = false;
                AttractionRegistration.IsVisible = false;
                AttractionRegistrationShadow.IsVisible = false;
                // Local state changes only after the backend call completes. If the awaited call
                // throws, these lines do not run and ThisUser keeps its old values. int.Parse
                // requires the selected item's text to be an integer.
                ThisUser.NumberOfPeople = int.Parse(NumberOfPeople.SelectedItem.ToString());
                ThisUser.From = StartDate.Date;
                ThisUser.To = EndDate.Date;
                // The member list is rebuilt from the updated ThisUser values.
                fillMemberList();
            }; 

            // A message of "loaded" shows the banner and dummyButton, and any other value hides
            // them. The null source filter accepts messages from any sender.
            MessagingCenter.Subscribe<object, string>(this, "AdEvent", (sender, result) => {
                if (result == "loaded") {
                    // The message may arrive off the UI thread, so view changes are moved to the
                    // main thread. ForceLayout makes the info overlay and its shadow resize when
                    // the banner appears or disappears.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AttractionBanner.IsVisible = true;
                        dummyButton.IsVisible = true;
                        AttractionInfo.ForceLayout();
                        AttractionInfoShadow.ForceLayout();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        dummyButton.IsVisible = false;
                        AttractionBanner.IsVisible = false;
                        AttractionInfo.ForceLayout();
                        AttractionInfoShadow.ForceLayout();
                    });
                }
            }, null);
            
            // On iOS the registration labels and pickers are set to the Medium named size plus 1.
            // Each shadow control takes its size from its visible counterpart, so the two line up.
            if(DeviceInfo.Platform == DevicePlatform.iOS)
            {
                NumberOfPeopleLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, NumberOfPeopleLabel) + 1; ;
                NumberOfPeople.FontSize = Device.GetNamedSize(NamedSize.Medium, NumberOfPeople) + 1;
                StartDatePicker.FontSize = Device.GetNamedSize(NamedSize.Medium, StartDatePicker) + 1;
                StartDate.FontSize = Device.GetNamedSize(NamedSize.Medium, StartDate) + 1;
                EndDatePicker.FontSize = Device.GetNamedSize(NamedSize.Medium, EndDatePicker) + 1;
                EndDate.FontSize = Device.GetNamedSize(NamedSize.Medium, EndDate) + 1;
                NumberOfPeopleLabelShadow.FontSize = Device.GetNamedSize(NamedSize.Medium, NumberOfPeopleLabel) + 1;
                NumberOfPeopleShadow.FontSize = Device.GetNamedSize(NamedSize.Medium, NumberOfPeople) + 1;
                StartDatePickerShadow.FontSize = Device.GetNamedSize(NamedSize.Medium, StartDatePicker) + 1;
                StartDateShadow.FontSize = Device.GetNamedSize(NamedSize.Medium, StartDate) + 1;
                EndDatePickerShadow.FontSize = Device.GetNamedSize(NamedSize.Medium, EndDatePicker) + 1;
                EndDateShadow.FontSize = Device.GetNamedSize(NamedSize.Medium, EndDate) + 1;
                optionsButton.Margin = new Thickness(5, 0,0,0);

                // VotingStatus uses EndDate's Medium size as its reference, so it matches the
                // registration fields.
                VotingStatus.FontSize = Device.GetNamedSize(NamedSize.Medium, EndDate) + 1;
                // The same spacing is applied to the stack and its shadow so that their rows stay
                // aligned.
                AttractionRegistrationStack.Spacing = 12;
                AttractionRegistrationStackShadow.Spacing = 12;
               

            }
        }
        }
        
}
