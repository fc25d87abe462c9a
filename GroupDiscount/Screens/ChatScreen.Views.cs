/*
 * Declares the named views of the ChatScreen page as private fields of its partial class, and
 * turns off warning CS1591 about missing XML documentation for the rest of the file. Several
 * panels are declared twice, once plain and once under a Shadow name, each with its own fields:
 * options and optionsShadow, members and membersShadow, VoteBox and VoteBoxShadow.
 * MemberRowTemplate keeps a reference back to the page.
 */
#pragma warning disable 1591

namespace GroupDiscount.Screens {
    public partial class ChatScreen : Xamarin.Forms.ContentPage {

        // Views built by InitializeComponent (ChatScreen.Layout.cs).
        private Xamarin.Forms.Label Arrow;
        /// <summary>
        /// AttractionImage and AttractionDetailImage are FFImageLoading CachedImage views, not
        /// Xamarin.Forms Images, so their loading and caching follow that library.
        /// </summary>
        private FFImageLoading.Forms.CachedImage AttractionImage;
        private Xamarin.Forms.Label AttractionName;
        private Xamarin.Forms.Label GroupEnd;
        private Xamarin.Forms.Label optionsButton;
        private Xamarin.Forms.Label VotingStatus;
        private Xamarin.Forms.Frame touchProposeButtonShadow;
        /// <summary>
        /// callVoteButton, touchProposeButton1 and sendButton are Frames and optionsButton is a
        /// Label, none of which has a Clicked event, so any tap handling on them has to go through
        /// a gesture recognizer.
        /// </summary>
        private Xamarin.Forms.Frame callVoteButton;
        private Xamarin.Forms.Frame touchProposeButton1;
        private Xamarin.Forms.AbsoluteLayout ChatLayout;
        private Xamarin.Forms.ListView Chat;
        private Xamarin.Forms.StackLayout BuyTicketsLayout;
        private Xamarin.Forms.Label BuyTicketsAtBooth;
        private Xamarin.Forms.Label BuyTicketsOnline;
        private Xamarin.Forms.Label NewMessages;
        private Xamarin.Forms.StackLayout optionsShadow;
        private Xamarin.Forms.ListView optionsListShadow;
        private Xamarin.Forms.StackLayout options;
        private Xamarin.Forms.ListView optionsList;
        private Custom_Renderers.CustomEditor MessageShadow;
        private Custom_Renderers.CustomEditor Message;
        private Xamarin.Forms.Frame sendButtonShadow;
        private Xamarin.Forms.Frame sendButton;
        private Xamarin.Forms.AbsoluteLayout GrayLayout;
        private Xamarin.Forms.StackLayout AttractionInfoShadow;
        private Xamarin.Forms.Label DescriptionShadow;
        private Xamarin.Forms.Button dummyButton;
        private Xamarin.Forms.StackLayout AttractionInfo;
        private Xamarin.Forms.AbsoluteLayout MapLayout;
        private FFImageLoading.Forms.CachedImage AttractionDetailImage;
        private Xamarin.Forms.Label AttractionDetailName;
        private Xamarin.Forms.Label Prices;
        private Xamarin.Forms.Label Description;
        private Xamarin.Forms.Button WebsiteButton;
        /// <summary>
        /// AttractionBanner is the AdBanner that AdBannerRenderer draws on Android; it shows an ad
        /// only after its startAD event is raised with AdArgs.
        /// </summary>
        private Custom_Renderers.AdBanner AttractionBanner;
        private Xamarin.Forms.StackLayout membersShadow;
        private Xamarin.Forms.ListView membersListShadow;
        private Xamarin.Forms.StackLayout members;
        private Xamarin.Forms.ListView membersList;
        private Xamarin.Forms.StackLayout AttractionRegistrationShadow;
        private Xamarin.Forms.StackLayout AttractionRegistrationStackShadow;
        private Xamarin.Forms.Label NumberOfPeopleLabelShadow;
        private Xamarin.Forms.Entry NumberOfPeopleShadow;
        private Xamarin.Forms.Label StartDatePickerShadow;
        private Xamarin.Forms.DatePicker StartDateShadow;
        private Xamarin.Forms.Label EndDatePickerShadow;
        private Xamarin.Forms.DatePicker EndDateShadow;
        private Xamarin.Forms.StackLayout AttractionRegistration;
        private Xamarin.Forms.StackLayout AttractionRegistrationStack;
        private Xamarin.Forms.Label NumberOfPeopleLabel;
        /// <summary>
        /// NumberOfPeople is a CustomPicker while its shadow NumberOfPeopleShadow is a plain Entry,
        /// so code that reads or sets both cannot treat them alike.
        /// </summary>
        private Custom_Renderers.CustomPicker NumberOfPeople;
        private Xamarin.Forms.Label StartDatePicker;
        private Xamarin.Forms.DatePicker StartDate;
        private Xamarin.Forms.Label EndDatePicker;
        private Xamarin.Forms.DatePicker EndDate;
        private Xamarin.Forms.Button ConfirmButton;
        private Xamarin.Forms.StackLayout VoteBoxShadow;
        private Xamarin.Forms.StackLayout proposeVoteShadow;
        private Xamarin.Forms.StackLayout VoteShadow;
        private Xamarin.Forms.Label ProposedVoteShadowText;
        private Xamarin.Forms.Image yesImageShadow;
        private Xamarin.Forms.Image noImageShadow;
        private Xamarin.Forms.StackLayout ResultShadow;
        private Xamarin.Forms.Label VoteResultShadow;
        private Xamarin.Forms.Label ResultShadowText;
        private Xamarin.Forms.StackLayout VoteBox;
        private Xamarin.Forms.StackLayout ProposeVote;
        private Xamarin.Forms.DatePicker ProposedDate;
        private Xamarin.Forms.TimePicker ProposedTime;
        // Vote and VoteResult share their names with data types; in expressions these members win.
        private Xamarin.Forms.StackLayout Vote;
        private Xamarin.Forms.Label VoteText;
        private Xamarin.Forms.Image yesImage;
        private Xamarin.Forms.Image noImage;
        private Xamarin.Forms.StackLayout Result;
        private Xamarin.Forms.Label VoteResultTitle;
        private Xamarin.Forms.Label VoteResult;
        private Xamarin.Forms.Label yesNumber;
        private Xamarin.Forms.Label noNumber;
        private Xamarin.Forms.StackLayout LeaveGroupShadow;
        private Xamarin.Forms.StackLayout LeaveGroup;

        private sealed partial class MemberRowTemplate
        {
            /// <summary>
            /// root is the page the row template belongs to; being internal, it can be set from
            /// ChatScreen itself even though the nested class is private.
            /// </summary>
            internal ChatScreen root;
        }
    }
}
