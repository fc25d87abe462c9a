/*
 * Builds the whole chat page in code: a header, a voting row, the chat list with overlays, the
 * message input, and a set of hidden dialogs on a root AbsoluteLayout. Most dialogs and pop-ups
 * come in pairs. A shadow copy holds a black card with the same views made transparent, sits
 * slightly offset, and is added before its partner so it draws behind it at the same size. Rows in
 * the options menu bind to the item properties optionIcon, optionText, color and enabled. The
 * fields assigned here are null until InitializeComponent has run.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using GroupDiscount.DataObjects;
using SkiaSharp;
using Microsoft.AppCenter.Analytics;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using GroupDiscount.Custom_Renderers;
using Xamarin.Essentials;
using FFImageLoading;
using System.Net.Http;
using System.Net.NetworkInformation;

namespace GroupDiscount.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatScreen : ContentPage
    {
        public ChatScreen()
        {
            // Every named field is assigned during this call, so code that uses them must run
            // after it.
            InitializeComponent();
        }

        /// <summary>
        /// iOS takes the font's registered name and Android takes the asset file plus a "#family"
        /// suffix. Other platforms get null, which leaves the label on the default font.
        /// </summary>
        private static string GetOptionFontFamily()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return "cooperblack";
                case Device.Android:
                    return "cooperblack.ttf#Cooper Black";
                default:
                    return null;
            }
        }

        private static Image CreateOptionIcon()
        {
            var optionIcon = new Image
            {
                Margin = new Thickness(10),
                HeightRequest = 25,
                WidthRequest = 25,
                Aspect = Aspect.AspectFit
            };
            // The path is resolved against each item of the list's ItemsSource.
            optionIcon.SetBinding(Image.SourceProperty, "optionIcon");
            return optionIcon;
        }

        private static Label CreateOptionLabel()
        {
            var optionLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = GetOptionFontFamily()
            };
            optionLabel.SetBinding(Label.TextProperty, "optionText");
            return optionLabel;
        }

        private static StackLayout CreateOptionRow(Image optionIcon, Label optionLabel)
        {
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            row.Children.Add(optionIcon);
            row.Children.Add(optionLabel);
            return row;
        }

        /// <summary>
        /// Used by the transparent shadow list, so the label colour is fixed instead of bound.
        /// </summary>
        private DataTemplate CreateOptionTemplate()
        {
            return new DataTemplate(() =>
            {
                var optionLabel = CreateOptionLabel();
                optionLabel.TextColor = Color.FromHex("#2F5597");

                return new ViewCell
                {
                    View = CreateOptionRow(CreateOptionIcon(), optionLabel)
                };
            });
        }

        private DataTemplate CreateSwitchableOptionTemplate()
        {
            return new DataTemplate(() =>
            {
                var optionLabel = CreateOptionLabel();
                // Colour and enabled state come from each item, so a single option can be shown
                // differently and disabled without rebuilding the list.
                optionLabel.SetBinding(Label.TextColorProperty, "color");

                var cell = new ViewCell
                {
                    View = CreateOptionRow(CreateOptionIcon(), optionLabel)
                };
                cell.SetBinding(Cell.IsEnabledProperty, "enabled");
                return cell;
            });
        }

        /// <summary>
        /// With AbsoluteLayoutFlags.All every bound is proportional: 0.5, 0.5, 1, 1 fills and centres.
        /// </summary>
        private static void Place(View view, double x, double y, double width, double height)
        {
            // Example: Chat is placed at (0.5, 1, 1, 0.92), so it spans the full width and the
            // bottom 92% of ChatLayout. The tickets banner at (0.5, 0, 1, 0.08) takes the top 8%.
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(view, new Rectangle(x, y, width, height));
        }

        private static Label NewLabel(NamedSize size, Color color, string font, string text = null)
        {
            return new Label
            {
                Text = text,
                FontSize = Device.GetNamedSize(size, typeof(Label)),
                TextColor = color,
                FontFamily = font,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
        }

        private static Frame NewCard(Color background, View content)
        {
            return new Frame
            {
                HasShadow = false,
                CornerRadius = 10,
                Padding = new Thickness(1),
                BackgroundColor = background,
                Content = content
            };
        }

        /// <summary>
        /// A dialog over the page, hidden until its opener fades it in. Its height follows its
        /// content, so a shadow copy (black card, see-through content of the same views, set a
        /// little lower right) keeps the dialog's size.
        /// </summary>
        private static StackLayout NewDialog(AbsoluteLayout parent, View content, bool shadow)
        {
            // A caller has to set IsVisible before animating Opacity, because both start off.
            var dialog = new StackLayout { IsVisible = false, Opacity = 0 };
            AbsoluteLayout.SetLayoutFlags(dialog, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            // Proportional X places the dialog at (parentWidth − 0.88·parentWidth)·x. On a
            // 400-wide parent that gives 24 for the dialog and 28.8 for the shadow, about 5 points
            // further right. Height is AutoSize, so it follows the content.
            AbsoluteLayout.SetLayoutBounds(dialog, new Rectangle(shadow ? 0.6 : 0.5, shadow ? 0.52 : 0.5, 0.88, AbsoluteLayout.AutoSize));
            // A view at zero opacity still takes its layout space, so the shadow card keeps the
            // same height as the real dialog's content but shows as plain black.
            if (shadow)
                content.Opacity = 0;
            dialog.Children.Add(NewCard(shadow ? Color.Black : Color.White, content));
            // Views added later draw on top, so each shadow must be created before its real
            // dialog.
            parent.Children.Add(dialog);
            return dialog;
        }

        /// <summary>
        /// Both the real and the shadow registration forms go through this method, so their row
        /// structure and height match. The shadow passes a 45-high BoxView where the real form
        /// passes its Confirm button.
        /// </summary>
        private static void AddRegistrationRows(StackLayout stack, View peopleLabel, View people, View datesLabel, View startDate, View toLabel, View endDate, View confirm)
        {
            var peopleRow = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand };
            peopleRow.Children.Add(peopleLabel);
            peopleRow.Children.Add(people);
            var datesRow = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand };
            datesRow.Children.Add(startDate);
            datesRow.Children.Add(toLabel);
            datesRow.Children.Add(endDate);
            stack.Children.Add(peopleRow);
            stack.Children.Add(datesLabel);
            stack.Children.Add(datesRow);
            stack.Children.Add(confirm);
        }

        private static StackLayout NewVoteQuestion(Label question, Image yes, Image no)
        {
            // Both answer images are fixed at 50×50, so the real vote question and its shadow lay
            // out at the same height.
            yes.HeightRequest = yes.WidthRequest = no.HeightRequest = no.WidthRequest = 50;
            var answers = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, Spacing = 40 };
            answers.Children.Add(yes);
            answers.Children.Add(no);
            var stack = new StackLayout { IsVisible = false };
            stack.Children.Add(question);
            stack.Children.Add(answers);
            return stack;
        }

        /// <summary>
        /// The margin keeps 10 on the left, right and bottom, and the fixed 35 height keeps dialog
        /// heights predictable for their shadows.
        /// </summary>
        private static Button NewButton(string text, Color background, string font)
        {
            return new Button
            {
                Text = text,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                HeightRequest = 35,
                Margin = new Thickness(10, 0, 10, 10),
                Padding = new Thickness(10, 0),
                BackgroundColor = background,
                TextColor = Color.White,
                FontFamily = font
            };
        }

        /// <summary>
        /// Stacking follows the order of addition. On root, the page is at the bottom, GrayLayout
        /// covers it, and the dialogs sit above both. Inside ChatLayout, the banner, the
        /// new-messages notice and the options menu are added after Chat, so they overlay it.
        /// </summary>
        private void InitializeComponent()
        {
            string cooperBlack = GetOptionFontFamily();
            string calibri = MessageFontFamily();
            Color titleColor = Color.FromHex("#2F5597");

            var root = new AbsoluteLayout { BackgroundColor = Color.FromRgb(255, 196, 9) };
            var page = new StackLayout { Spacing = 0 };
            Place(page, 0.5, 0.5, 1, 1);
            root.Children.Add(page);

            // Header: back arrow, attraction, group end date, options button
            var header = new StackLayout { Orientation = StackOrientation.Horizontal, BackgroundColor = Color.White, Padding = new Thickness(5), Spacing = 5 };
            Arrow = NewLabel(NamedSize.Large, titleColor, calibri, "<");
            Arrow.FontAttributes = FontAttributes.Bold;
            Arrow.WidthRequest = 30;
            Arrow.HorizontalOptions = LayoutOptions.Start;
            header.Children.Add(Arrow);
            AttractionImage = new CachedImage
            {
                DownsampleToViewSize = true,
                HeightRequest = 40,
                WidthRequest = 40,
                Aspect = Aspect.AspectFill,
                Transformations = { new CircleTransformation() }
            };
            header.Children.Add(AttractionImage);
            var titleStack = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            AttractionName = NewLabel(NamedSize.Medium, titleColor, cooperBlack);
            AttractionName.HorizontalOptions = LayoutOptions.Start;
            titleStack.Children.Add(AttractionName);
            GroupEnd = NewLabel(NamedSize.Micro, Color.Gray, calibri);
            GroupEnd.HorizontalOptions = LayoutOptions.Start;
            titleStack.Children.Add(GroupEnd);
            header.Children.Add(titleStack);
            optionsButton = NewLabel(NamedSize.Large, titleColor, calibri, "\u22EE");
            optionsButton.WidthRequest = 30;
            optionsButton.HorizontalOptions = LayoutOptions.End;
            header.Children.Add(optionsButton);
            page.Children.Add(header);

            // Voting status and the call-vote button between its shadow and its highlight
            var votingRow = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(10, 5) };
            VotingStatus = NewLabel(NamedSize.Small, titleColor, calibri);
            VotingStatus.HorizontalOptions = LayoutOptions.StartAndExpand;
            votingRow.Children.Add(VotingStatus);
            var callVoteGrid = new Grid { HorizontalOptions = LayoutOptions.End };
            touchProposeButtonShadow = new Frame { HasShadow = false, CornerRadius = 15, Margin = new Thickness(2, 2, 0, 0), BackgroundColor = Color.Transparent, BorderColor = Color.Black, InputTransparent = true };
            callVoteGrid.Children.Add(touchProposeButtonShadow);
            callVoteButton = NewCard(titleColor, NewLabel(NamedSize.Small, Color.White, calibri, "Call a Vote"));
            callVoteButton.CornerRadius = 15;
            callVoteButton.Padding = new Thickness(10, 5);
            callVoteGrid.Children.Add(callVoteButton);
            touchProposeButton1 = new Frame { HasShadow = false, CornerRadius = 15, BackgroundColor = Color.Transparent, BorderColor = Color.White, InputTransparent = true };
            callVoteGrid.Children.Add(touchProposeButton1);
            votingRow.Children.Add(callVoteGrid);
            page.Children.Add(votingRow);

            // Chat, with the tickets banner, the new-messages notice and the options menu over it
            ChatLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            Chat = new ListView
            {
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                SelectionMode = ListViewSelectionMode.None,
                ItemTemplate = CreateMessageTemplate()
            };
            Place(Chat, 0.5, 1, 1, 0.92);
            ChatLayout.Children.Add(Chat);

            BuyTicketsLayout = new StackLayout { Orientation = StackOrientation.Horizontal, BackgroundColor = Color.White, Padding = new Thickness(5), Spacing = 0 };
            Place(BuyTicketsLayout, 0.5, 0, 1, 0.08);
            BuyTicketsAtBooth = NewLabel(NamedSize.Small, titleColor, calibri);
            BuyTicketsAtBooth.HorizontalOptions = LayoutOptions.EndAndExpand;
            BuyTicketsLayout.Children.Add(BuyTicketsAtBooth);
            BuyTicketsOnline = NewLabel(NamedSize.Small, Color.Blue, calibri, "online");
            BuyTicketsOnline.TextDecorations = TextDecorations.Underline;
            BuyTicketsOnline.HorizontalOptions = LayoutOptions.StartAndExpand;
            BuyTicketsLayout.Children.Add(BuyTicketsOnline);
            ChatLayout.Children.Add(BuyTicketsLayout);

            NewMessages = NewLabel(NamedSize.Small, Color.White, calibri, "New messages");
            NewMessages.BackgroundColor = titleColor;
            NewMessages.IsVisible = false;
            Place(NewMessages, 0.5, 0.97, 0.4, 0.06);
            ChatLayout.Children.Add(NewMessages);

            optionsListShadow = new ListView
            {
                Opacity = 0,
                RowHeight = 45,
                HeightRequest = 180,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent,
                ItemTemplate = CreateOptionTemplate()
            };
            // Both lists answer a tap, as AttractionMenu's filter lists do.
            optionsListShadow.ItemTapped += OptionsList_ItemTapped;
            optionsShadow = new StackLayout { IsVisible = false, Opacity = 0, Margin = new Thickness(0, 3, 2, 0) };
            AbsoluteLayout.SetLayoutFlags(optionsShadow, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(optionsShadow, new Rectangle(1, 0, 0.6, AbsoluteLayout.AutoSize));
            optionsShadow.Children.Add(NewCard(Color.Black, optionsListShadow));
            ChatLayout.Children.Add(optionsShadow);

            optionsList = new ListView
            {
                RowHeight = 45,
                HeightRequest = 180,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent,
                ItemTemplate = CreateSwitchableOptionTemplate()
            };
            optionsList.ItemTapped += OptionsList_ItemTapped;
            options = new StackLayout { IsVisible = false, Opacity = 0, Margin = new Thickness(0, 0, 5, 0) };
            AbsoluteLayout.SetLayoutFlags(options, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(options, new Rectangle(1, 0, 0.6, AbsoluteLayout.AutoSize));
            options.Children.Add(NewCard(Color.White, optionsList));
            ChatLayout.Children.Add(options);
            page.Children.Add(ChatLayout);

            // Message editor and send button, each over its shadow
            var inputRow = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(5), Spacing = 5 };
            var messageGrid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            MessageShadow = new CustomEditor { Opacity = 0, AutoSize = EditorAutoSizeOption.TextChanges, FontFamily = calibri };
            var messageShadowCard = NewCard(Color.Black, MessageShadow);
            messageShadowCard.Opacity = 0.5;
            messageShadowCard.CornerRadius = 20;
            messageShadowCard.Margin = new Thickness(3, 3, 0, 0);
            messageGrid.Children.Add(messageShadowCard);
            Message = new CustomEditor { AutoSize = EditorAutoSizeOption.TextChanges, Placeholder = "Message", TextColor = Color.Black, FontFamily = calibri };
            var messageCard = NewCard(Color.White, Message);
            messageCard.CornerRadius = 20;
            messageCard.Padding = new Thickness(10, 0);
            messageGrid.Children.Add(messageCard);
            inputRow.Children.Add(messageGrid);
            var sendGrid = new Grid { VerticalOptions = LayoutOptions.End, HeightRequest = 45, WidthRequest = 45 };
            sendButtonShadow = NewCard(Color.Black, null);
            sendButtonShadow.Opacity = 0.5;
            sendButtonShadow.Margin = new Thickness(3, 3, 0, 0);
            sendButton = NewCard(Color.Green, NewLabel(NamedSize.Small, Color.White, calibri, "Send"));
            sendButtonShadow.CornerRadius = sendButton.CornerRadius = 22;
            sendGrid.Children.Add(sendButtonShadow);
            sendGrid.Children.Add(sendButton);
            inputRow.Children.Add(sendGrid);
            page.Children.Add(inputRow);

            GrayLayout = new AbsoluteLayout { BackgroundColor = Color.Gray, Opacity = 0, IsVisible = false };
            Place(GrayLayout, 0.5, 0.5, 1, 1);
            root.Children.Add(GrayLayout);

            // Attraction details (the constructor adds the map to MapLayout), shadow first
            var infoShadowStack = new StackLayout { Spacing = 5 };
            infoShadowStack.Children.Add(new BoxView { HeightRequest = 260 });
            DescriptionShadow = NewLabel(NamedSize.Medium, Color.White, calibri);
            DescriptionShadow.HorizontalTextAlignment = TextAlignment.Start;
            DescriptionShadow.Margin = new Thickness(10, 0, 10, 0);
            infoShadowStack.Children.Add(DescriptionShadow);
            infoShadowStack.Children.Add(new BoxView { HeightRequest = 45 });
            dummyButton = new Button { MinimumHeightRequest = 50, Text = "Nothing" };
            infoShadowStack.Children.Add(dummyButton);
            AttractionInfoShadow = NewDialog(root, infoShadowStack, true);

            var infoStack = new StackLayout { Spacing = 5 };
            MapLayout = new AbsoluteLayout { HeightRequest = 150 };
            infoStack.Children.Add(MapLayout);
            AttractionDetailImage = new CachedImage
            {
                DownsampleToViewSize = true,
                HeightRequest = 50,
                WidthRequest = 50,
                Aspect = Aspect.AspectFit,
                Transformations = { new CircleTransformation() }
            };
            infoStack.Children.Add(AttractionDetailImage);
            AttractionDetailName = NewLabel(NamedSize.Medium, titleColor, cooperBlack);
            AttractionDetailName.FontAttributes = FontAttributes.Bold;
            infoStack.Children.Add(AttractionDetailName);
            Prices = NewLabel(NamedSize.Small, Color.Black, calibri);
            infoStack.Children.Add(Prices);
            Description = NewLabel(NamedSize.Medium, Color.Black, calibri);
            Description.HorizontalTextAlignment = TextAlignment.Start;
            Description.Margin = new Thickness(10, 0, 10, 0);
            infoStack.Children.Add(Description);
            WebsiteButton = NewButton("Visit Website", Color.Green, calibri);
            infoStack.Children.Add(WebsiteButton);
            AttractionBanner = new AdBanner
            {
                BackgroundColor = Color.Transparent,
                MinimumHeightRequest = 50,
                Size = AdBanner.Sizes.Standardbanner,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            infoStack.Children.Add(AttractionBanner);
            AttractionInfo = NewDialog(root, infoStack, false);

            // Member list: MemberRowTemplate builds each row with its Report button; the shadow rows have none
            var membersTitle = NewLabel(NamedSize.Medium, titleColor, cooperBlack, "Group Members");
            membersListShadow = new ListView
            {
                IsEnabled = false,
                RowHeight = 80,
                HeightRequest = 320,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent,
                ItemTemplate = CreateMemberCellTemplate()
            };
            var membersShadowStack = new StackLayout();
            membersShadowStack.Children.Add(new BoxView { HeightRequest = 30 });
            membersShadowStack.Children.Add(membersListShadow);
            membersShadow = NewDialog(root, membersShadowStack, true);

            var memberRows = new MemberRowTemplate { root = this };
            membersList = new ListView
            {
                RowHeight = 80,
                HeightRequest = 320,
                SelectionMode = ListViewSelectionMode.None,
                SeparatorVisibility = SeparatorVisibility.None,
                BackgroundColor = Color.Transparent,
                ItemTemplate = new DataTemplate(memberRows.LoadDataTemplate)
            };
            var membersStack = new StackLayout();
            membersStack.Children.Add(membersTitle);
            membersStack.Children.Add(membersList);
            members = NewDialog(root, membersStack, false);

            // Update My Details: party size and dates, shadow first
            NumberOfPeopleLabelShadow = NewLabel(NamedSize.Medium, titleColor, calibri, "How many of you?");
            NumberOfPeopleShadow = new Entry { WidthRequest = 40, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)), FontFamily = calibri };
            StartDatePickerShadow = NewLabel(NamedSize.Medium, titleColor, calibri, "When are you available?");
            StartDateShadow = new DatePicker { Format = "dd-MM-yyy", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DatePicker)), FontFamily = calibri };
            EndDatePickerShadow = NewLabel(NamedSize.Medium, titleColor, calibri, "to");
            EndDateShadow = new DatePicker { Format = "dd-MM-yyy", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DatePicker)), FontFamily = calibri };
            AttractionRegistrationStackShadow = new StackLayout { Spacing = 5 };
            AddRegistrationRows(AttractionRegistrationStackShadow, NumberOfPeopleLabelShadow, NumberOfPeopleShadow, StartDatePickerShadow, StartDateShadow, EndDatePickerShadow, EndDateShadow, new BoxView { HeightRequest = 45 });
            AttractionRegistrationShadow = NewDialog(root, AttractionRegistrationStackShadow, true);

            NumberOfPeopleLabel = NewLabel(NamedSize.Medium, titleColor, calibri, "How many of you?");
            NumberOfPeople = new CustomPicker { WidthRequest = 40, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(CustomPicker)), BackgroundColor = Color.White, TextColor = Color.Black, FontFamily = calibri };
            StartDatePicker = NewLabel(NamedSize.Medium, titleColor, calibri, "When are you available?");
            StartDate = new DatePicker { Format = "dd-MM-yyy", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DatePicker)), FontFamily = calibri };
            EndDatePicker = NewLabel(NamedSize.Medium, titleColor, calibri, "to");
            EndDate = new DatePicker { Format = "dd-MM-yyy", FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DatePicker)), FontFamily = calibri };
            ConfirmButton = NewButton("Confirm", Color.Green, calibri);
            AttractionRegistrationStack = new StackLayout { Spacing = 5 };
            AddRegistrationRows(AttractionRegistrationStack, NumberOfPeopleLabel, NumberOfPeople, StartDatePicker, StartDate, EndDatePicker, EndDate, ConfirmButton);
            AttractionRegistration = NewDialog(root, AttractionRegistrationStack, false);

            // Vote box: one of the propose form, the vote question and the result shows; shadow first
            proposeVoteShadow = new StackLayout();
            proposeVoteShadow.Children.Add(new BoxView { HeightRequest = 180 });
            ProposedVoteShadowText = NewLabel(NamedSize.Medium, Color.White, calibri);
            yesImageShadow = new Image();
            noImageShadow = new Image();
            VoteShadow = NewVoteQuestion(ProposedVoteShadowText, yesImageShadow, noImageShadow);
            VoteResultShadow = NewLabel(NamedSize.Large, Color.White, cooperBlack);
            ResultShadowText = NewLabel(NamedSize.Medium, Color.White, calibri);
            ResultShadow = new StackLayout { IsVisible = false };
            ResultShadow.Children.Add(VoteResultShadow);
            ResultShadow.Children.Add(ResultShadowText);
            ResultShadow.Children.Add(new BoxView { HeightRequest = 30 });
            var voteBoxShadowStack = new StackLayout { Padding = new Thickness(10) };
            voteBoxShadowStack.Children.Add(proposeVoteShadow);
            voteBoxShadowStack.Children.Add(VoteShadow);
            voteBoxShadowStack.Children.Add(ResultShadow);
            VoteBoxShadow = NewDialog(root, voteBoxShadowStack, true);

            ProposeVote = new StackLayout { Spacing = 5 };
            ProposeVote.Children.Add(NewLabel(NamedSize.Medium, titleColor, cooperBlack, "When shall we meet?"));
            ProposedDate = new DatePicker { Format = "dd-MM-yyyy", HorizontalOptions = LayoutOptions.Center, FontFamily = calibri };
            ProposeVote.Children.Add(ProposedDate);
            ProposedTime = new TimePicker { Format = "HH:mm", HorizontalOptions = LayoutOptions.Center, FontFamily = calibri };
            ProposeVote.Children.Add(ProposedTime);
            var proposeButton = NewButton("Propose", Color.Green, calibri);
            proposeButton.Clicked += ProposeButton_Clicked;
            ProposeVote.Children.Add(proposeButton);

            VoteText = NewLabel(NamedSize.Medium, titleColor, calibri);
            yesImage = new Image();
            noImage = new Image();
            var yesTap = new TapGestureRecognizer();
            yesTap.Tapped += VoteAnswer_Tapped;
            yesImage.GestureRecognizers.Add(yesTap);
            var noTap = new TapGestureRecognizer();
            noTap.Tapped += VoteAnswer_Tapped;
            noImage.GestureRecognizers.Add(noTap);
            Vote = NewVoteQuestion(VoteText, yesImage, noImage);

            VoteResultTitle = NewLabel(NamedSize.Large, titleColor, cooperBlack);
            VoteResult = NewLabel(NamedSize.Medium, Color.Black, calibri);
            yesNumber = NewLabel(NamedSize.Medium, Color.Green, calibri);
            noNumber = NewLabel(NamedSize.Medium, Color.Red, calibri);
            var counts = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand };
            counts.Children.Add(new Image { HeightRequest = 30, WidthRequest = 30, Source = ImageSource.FromResource("GroupDiscount.Resources.yes.png") });
            counts.Children.Add(yesNumber);
            counts.Children.Add(new Image { HeightRequest = 30, WidthRequest = 30, Source = ImageSource.FromResource("GroupDiscount.Resources.no.png") });
            counts.Children.Add(noNumber);
            Result = new StackLayout { IsVisible = false };
            Result.Children.Add(VoteResultTitle);
            Result.Children.Add(VoteResult);
            Result.Children.Add(counts);
            var voteBoxStack = new StackLayout { Padding = new Thickness(10) };
            voteBoxStack.Children.Add(ProposeVote);
            voteBoxStack.Children.Add(Vote);
            voteBoxStack.Children.Add(Result);
            VoteBox = NewDialog(root, voteBoxStack, false);

            // Leave Group confirmation, shadow first
            LeaveGroupShadow = NewDialog(root, new BoxView { HeightRequest = 110 }, true);
            var leaveStack = new StackLayout { Padding = new Thickness(10) };
            leaveStack.Children.Add(NewLabel(NamedSize.Medium, titleColor, calibri, "Are you sure you want to leave this group?"));
            var leaveButtons = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand };
            var leaveButton = NewButton("Leave", Color.Red, calibri);
            leaveButton.Clicked += LeaveButton_Clicked;
            leaveButtons.Children.Add(leaveButton);
            var stayButton = NewButton("Cancel", Color.Green, calibri);
            stayButton.Clicked += (sender, e) => RemoveAllFromView();
            leaveButtons.Children.Add(stayButton);
            leaveStack.Children.Add(leaveButtons);
            LeaveGroup = NewDialog(root, leaveStack, false);

            Content = root;
        }
    }
}
