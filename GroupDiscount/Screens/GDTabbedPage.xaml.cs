/*
 * Sets up the app's main tab container: it places Android tabs at the bottom, colours the bar,
 * hides the navigation bar and registers itself with the backend manager. Each tab switch loads
 * the shown tab and, when the device has Internet access and the token refresh succeeds,
 * reconnects the chat and vote services with the refreshed token. On the first appearance with a
 * signed-in user, it picks the starting tab from the notification arguments. Later appearances
 * reload the current tab only when the relevant navigation stack counts match.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using GroupDiscount.Screens;
using Xamarin.Essentials;
using GroupDiscount.Custom_Renderers;
using GroupDiscount.DataManagers;

namespace GroupDiscount.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GDTabbedPage : CustomTabbedPage
    {
        /// <summary>
        /// Cleared before the first await in OnAppearing, so the notification routing runs only on
        /// the first appearance.
        /// </summary>
        private bool firstStart = true;
        internal string notificationGroup;
        private Attraction notificationAttraction;

        public GDTabbedPage (string groupid, Attraction attraction)
        {
            InitializeComponent ();

            // Both values are read in OnAppearing's first-start branch; a non-null attraction
            // takes precedence over the group id.
            notificationGroup = groupid;
            notificationAttraction = attraction;

            On<iOS>().SetUseSafeArea(true);
            On<Android>().SetToolbarPlacement(ToolbarPlacement.Bottom);

            BarBackgroundColor = Color.Green;

            // hide the navigation bar
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            // Publishes this instance through the shared default manager's tabbedPage field.
            BackendManager.DefaultManager.tabbedPage = this;
            CurrentPageChanged += GDTabbedPage_CurrentPageChanged;
        }

        private async void GDTabbedPage_CurrentPageChanged(object sender, EventArgs e)
        {
            // The Attractions tab loads its tiles on its first show (later shows reload in its OnAppearing);
            // the Groups tab loads its list on every show, the first one included.
            if (CurrentPage is AttractionMenu)
                (CurrentPage as AttractionMenu).StartUp();
            else if (CurrentPage is ActiveSearches)
                (CurrentPage as ActiveSearches).updateList();
            // Only full Internet access leads to a refresh; limited or no access skips
            // reconnecting, and a false refresh result also skips it.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                if (await BackendManager.DefaultManager.refreshToken())
                {
                    signalRInit();
                }
            }         
        }

        /// <summary>
        /// Sets the same user token on both services before connecting; the chat connection is
        /// awaited before the vote connection starts.
        /// </summary>
        public async void signalRInit()
        {
            App.ChatService.setToken(BackendManager.DefaultManager.CurrentClient.CurrentUser.MobileServiceAuthenticationToken);
            App.VoteService.setToken(BackendManager.DefaultManager.CurrentClient.CurrentUser.MobileServiceAuthenticationToken);
            await App.ChatService.Connect();
            await App.VoteService.Connect();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Without a user id, neither the first-start routing nor the reload logic runs.
            if (BackendManager.DefaultManager.CurrentClient.CurrentUser.UserId != null)
            {
                if (firstStart)
                {
                    firstStart = false;
                    if (notificationAttraction != null)
                    {
                        // Assumes the first child is an AttractionMenu; if this changes the tab,
                        // CurrentPageChanged runs StartUp before the chat opens.
                        CurrentPage = Children[0];
                        await (CurrentPage as AttractionMenu).OpenNotificationGroupChat(notificationAttraction);
                    }
                    // Showing the Groups tab loads it (GDTabbedPage_CurrentPageChanged).
                    else if (notificationGroup != null)
                    {
                        // Both remaining branches select the second tab; notificationGroup is not
                        // used here beyond the null check.
                        CurrentPage = Children[1];
                    }
                    else
                    {
                        CurrentPage = Children[1];
                    }
                    // Skips the reload checks below on the first appearance.
                    return;
                }

                if (CurrentPage is ActiveSearches)
                {
                    // Reloads only when the stack count is exactly 1; a count of 2 skips the
                    // reload.
                    if(BackendManager.DefaultManager.ActiveSearchNavigationStack.Count == 1)
                    (CurrentPage as ActiveSearches).updateList();
                }
                else if (CurrentPage is AttractionMenu)
                {
                    // Also reloads the Attractions tab when its stack count is 2 and the Groups
                    // stack count is 1, but without the online/offline update.
                    if (BackendManager.DefaultManager.AttractionNavigationStack.Count == 1)
                    {
                        (CurrentPage as AttractionMenu).StartUp();
                        // Any access other than None, including limited access, takes this branch;
                        // only None shows the offline state.
                        if (NetworkAccess.None != Connectivity.NetworkAccess)
                        {
                            (CurrentPage as AttractionMenu).ShowOnline();
                        }
                        else
                        {
                            (CurrentPage as AttractionMenu).ShowOffline();
                        }
                    }
                    else if (BackendManager.DefaultManager.AttractionNavigationStack.Count == 2 && BackendManager.DefaultManager.ActiveSearchNavigationStack.Count == 1)
                    {
                        (CurrentPage as AttractionMenu).StartUp();
                    }
                }
            }
        }
    }
}
