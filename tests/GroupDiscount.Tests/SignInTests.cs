/*
 * Drives sign-in on a simulated phone against an in-process backend, through Google, Facebook and
 * returning-user launches. Each test launches the app, seeds or changes the backend store, taps a
 * sign-in image, then waits for the resulting screen. It asserts on the properties the app saved.
 * Helpers read saved app properties, check the sign-in images are on screen, and add users with a
 * profile image to the store.
 */
using System;
using GroupDiscount.Backend;
using GroupDiscount.Stubs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace GroupDiscount.Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one at a time, so these tests can share the one
    /// phone and backend without running in parallel.
    /// </summary>
    [Collection("Phone")]
    public class SignInTests
    {
        const string Banned = "You cannot use ValleTia!";

        /// <summary>
        /// Returns null for a key the app never saved, which lets tests assert that sign-in left no
        /// user or token behind.
        /// </summary>
        internal static object Saved(string key) => Application.Current.Properties.TryGetValue(key, out var value) ? value : null;

        /// <summary>
        /// A null screen dump fails the pattern and gives false, and both images must be listed for
        /// true.
        /// </summary>
        internal static bool ButtonsShown => Screen.Show() is string s && s.Contains("Image googleSignIn") && s.Contains("Image facebookSignIn");

        // The device's account for the provider (null: none, the sign-in is cancelled), then a tap on its sign-in image.
        internal static void SignInWith(string provider, string account)
        {
            if (provider == "google") Phone.GoogleAccount = account; else Phone.FacebookAccount = account;
            Screen.Tap(provider + "SignIn");
        }

        static void AddUser(string userID, string name, bool banned = false)
        {
            // The user record and its image are added under the store lock, the same lock taken
            // when a test later flips a user's ban flag.
            lock (BackendHost.Store)
            {
                BackendHost.Store.Users.Add(new Backend.User { UserID = userID, Name = name, ImageName = userID + ".png", Banned = banned });
                BackendHost.Store.Images[userID + ".png"] = TestPhone.Png;
            }
        }

        [Theory, InlineData("google"), InlineData("facebook")]
        public void Known_user_lands_on_the_tabs_with_the_user_saved(string provider)
        {
            TestPhone.Launch();
            AddUser(provider + "|carol", "Carol");

            SignInWith(provider, "carol");

            // The second argument of Assert.True is the failure message, so a timeout reports the
            // current screen dump.
            Assert.True(TestPhone.WaitFor(() => TestPhone.OnTabs), Screen.Show());
            Assert.Equal(provider + "|carol", Saved("UserID"));
            Assert.Equal("Carol", Saved("Name"));
            Assert.Equal(TestPhone.Png, (byte[])Saved("ProfileImage"));
            // CheckToken maps the saved access token back to a user ID, so this proves the token
            // was issued for the signed-in user.
            Assert.Equal(provider + "|carol", BackendHost.CheckToken((string)Saved("AccessToken")));
        }

        [Theory, InlineData("google"), InlineData("facebook")]
        public void Unknown_user_sees_the_create_profile_form(string provider)
        {
            TestPhone.Launch();

            SignInWith(provider, "dora");

            Assert.True(TestPhone.WaitFor(() => Screen.Show().Contains("Button createProfile")), Screen.Show());
            Assert.False(ButtonsShown);
            Assert.Null(Saved("UserID"));
        }

        [Theory, InlineData("google"), InlineData("facebook")]
        public void Banned_user_gets_the_ban_alert_and_the_buttons_back(string provider)
        {
            TestPhone.Launch();
            // Only the Facebook case seeds a banned user in the store; the Google case seeds
            // nothing here.
            if (provider == "facebook") AddUser("facebook|banned", "Mallory", banned: true);

            SignInWith(provider, "banned");

            Assert.True(TestPhone.WaitFor(() => Screen.Dialog?.Contains(Banned) == true), Screen.Show());
            Screen.Answer("OK");
            Assert.True(ButtonsShown, Screen.Show());
            Assert.Null(Saved("UserID"));
        }

        [Theory, InlineData("google"), InlineData("facebook")]
        public void No_account_on_the_device_brings_the_buttons_back(string provider)
        {
            TestPhone.Launch();

            SignInWith(provider, null);

            Assert.True(TestPhone.WaitFor(() => ButtonsShown), Screen.Show());
            Assert.IsType<Login>(TestPhone.Page);
            Assert.Null(Saved("AccessToken"));
        }

        [Fact]
        public void An_activity_result_before_any_Facebook_sign_in_leaves_the_buttons()
        {
            var activity = TestPhone.Launch();

            MainLoop.Invoke(() => activity.PerformActivityResult(9001, Android.App.Result.Ok, new Android.Content.Intent()));

            Assert.True(ButtonsShown, Screen.Show());
        }

        [Fact]
        public void Facebook_sign_in_while_the_backend_is_down_brings_the_buttons_back()
        {
            TestPhone.Launch();
            BackendHost.Stop();
            // The finally block restarts the backend even when an assertion fails, so later tests
            // in the collection find it running.
            try
            {
                SignInWith("facebook", "carol");

                Assert.True(TestPhone.WaitFor(() => ButtonsShown), Screen.Show());
                Assert.Null(Saved("UserID"));
            }
            finally { BackendHost.Start(TestPhone.BackendUrl); }
        }

        [Fact]
        public void Cancelled_Google_sign_in_after_logout_does_not_sign_the_last_user_in_again()
        {
            TestPhone.Launch();
            TestPhone.SignIn("alice");
            Screen.Tab("Profile");
            Screen.Tap("logoutButton");
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is Login && ButtonsShown), Screen.Show());

            SignInWith("google", null);
            // A cancelled sign-in gives nothing to wait for, so pending work is drained before
            // asserting that the tabs never appeared.
            Screen.RunUntilIdle();

            Assert.False(TestPhone.OnTabs, Screen.Show());
            Assert.True(ButtonsShown, Screen.Show());
        }

        [Theory, InlineData(false), InlineData(true)]
        public void Returning_user_gets_the_tabs_with_a_fresh_token_when_it_expired(bool expired)
        {
            TestPhone.Launch();
            string userID = TestPhone.SignIn("alice");
            string token = (string)Saved("AccessToken");
            if (expired)
            {
                // A negative lifetime gives a token that expired five minutes ago; the lifetime
                // goes back to one hour so the token the app gets on relaunch is valid.
                BackendHost.TokenLifetime = TimeSpan.FromMinutes(-5);
                token = BackendHost.IssueToken(userID);
                BackendHost.TokenLifetime = TimeSpan.FromHours(1);
                // The expired token is written and persisted on the main loop so the relaunch
                // below reads it as the stored token.
                MainLoop.Run(async () => { Application.Current.Properties["AccessToken"] = token; await Application.Current.SavePropertiesAsync(); });
            }

            TestPhone.Launch(freshPhone: false);

            Assert.True(TestPhone.WaitFor(() => TestPhone.OnTabs), Screen.Show());
            // Not expired: the stored token is kept unchanged; expired: a different, newly issued
            // token replaces it.
            Assert.Equal(expired, (string)Saved("AccessToken") != token);
            Assert.Equal(userID, BackendHost.CheckToken((string)Saved("AccessToken")));
        }

        [Fact]
        public void Returning_user_offline_gets_the_tabs_at_once()
        {
            TestPhone.Launch();
            TestPhone.SignIn("alice");
            Screen.SetNetwork(false);

            TestPhone.Launch(freshPhone: false);

            // No WaitFor here: with the network off, the tabs must already be showing when Launch
            // returns.
            Assert.True(TestPhone.OnTabs, Screen.Show());
        }

        [Fact]
        public void Returning_user_banned_since_is_sent_back_to_Login()
        {
            TestPhone.Launch();
            string userID = TestPhone.SignIn("alice");
            lock (BackendHost.Store) BackendHost.Store.User(userID).Banned = true;
            bool alertOnMainThread = false; // Android shows dialogs only from its UI thread
            // Subscribed before the relaunch so the ban alert raised during start-up is caught.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (p, a) => alertOnMainThread = MainLoop.IsMainThread);

            TestPhone.Launch(freshPhone: false);

            Assert.True(TestPhone.WaitFor(() => Screen.Dialog?.Contains(Banned) == true), Screen.Show());
            // Unsubscribed before the remaining asserts so the handler does not outlive this test.
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            Assert.True(alertOnMainThread);
            Screen.Answer("OK");
            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is Login && ButtonsShown), Screen.Show());
            Assert.Null(Saved("UserID"));
        }
    }
}
