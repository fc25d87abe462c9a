/*
 * Covers creating, updating and leaving a user profile through the app's screens on the simulated
 * phone, checking both what the backend stored and what the app saved. Sign-in steps and the
 * readers for saved properties and login buttons come from SignInTests through the static import.
 * A generated 640x480 photo is put in the gallery so the picker has something to choose, and
 * uploads are decoded to confirm they were shrunk to 320x240 in the same format. Hub connection
 * states are read from the services' private fields, as TestPhone.Reset does.
 */
using System.IO;
using System.Reflection;
using GroupDiscount.Backend;
using GroupDiscount.DataManagers;
using GroupDiscount.Stubs;
using Microsoft.AspNet.SignalR.Client;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;
using static GroupDiscount.Tests.SignInTests;

namespace GroupDiscount.Tests
{
    [Collection("Phone")]
    public class ProfileTests
    {
        // A 640x480 photo in the gallery (the picker's first choice).
        static byte[] Photo(string extension)
        {
            string path = Path.Combine(Screen.AppFolder, "photo" + extension);
            using (var bitmap = new SKBitmap(640, 480))
            {
                bitmap.Erase(SKColors.Teal);
                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(extension == ".png" ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 90))
                    File.WriteAllBytes(path, data.ToArray());
            }
            DeviceState.Gallery.Add(path);
            return File.ReadAllBytes(path);
        }

        static void AssertUploaded320x240(string imageName, SKEncodedImageFormat format)
        {
            byte[] uploaded;
            // The image is read under the store's lock, since the backend writes the same store.
            lock (BackendHost.Store) uploaded = BackendHost.Store.Images[imageName];
            // SKCodec reads only the header to report size and format: 640x480 halved is 320x240,
            // keeping the 4:3 shape.
            using (var codec = SKCodec.Create(new MemoryStream(uploaded)))
                Assert.Equal((320, 240, format), (codec.Info.Width, codec.Info.Height, codec.EncodedFormat));
        }

        static void CreateProfileForm(string account)
        {
            TestPhone.Launch();
            SignInWith("google", account);
            // The account is not yet known to the backend, so signing in leads to the profile form
            // instead of the tabs.
            Assert.True(TestPhone.WaitFor(() => Screen.Show().Contains("Button createProfile")), Screen.Show());
        }

        static ConnectionState State(object service) =>
            ((HubConnection)service.GetType().GetField("_connection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service)).State;

        [Fact]
        public void Create_profile_uploads_the_resized_photo_creates_the_user_and_opens_the_tabs()
        {
            CreateProfileForm("dave");
            byte[] photo = Photo(".jpg");

            Screen.Tap("profileImage");
            Screen.Type("nickNameBox", "Dave");
            Screen.Tap("dataprotection");
            Screen.Tap("termsandconditions");
            Screen.Tap("createProfile");

            Assert.True(TestPhone.WaitFor(() => TestPhone.OnTabs), Screen.Show());
            // Picking the photo left storage permission granted.
            Assert.Equal(PermissionStatus.Granted, CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage).Result);
            Assert.Equal("Dave", BackendHost.Store.User("google|dave").Name);
            // The image name joins the user id and the picked file's extension: "google|dave" plus
            // ".jpg".
            Assert.Equal("google|dave.jpg", BackendHost.Store.User("google|dave").ImageName);
            AssertUploaded320x240("google|dave.jpg", SKEncodedImageFormat.Jpeg);
            Assert.Equal("google|dave", Saved("UserID"));
            Assert.Equal("Dave", Saved("Name"));
            // The phone keeps the original photo bytes, while the backend holds the shrunk copy.
            Assert.Equal(photo, (byte[])Saved("ProfileImage"));
        }

        [Fact]
        public void Create_profile_asks_for_the_photo_nickname_privacy_policy_and_terms_in_that_order()
        {
            CreateProfileForm("erin");
            Photo(".jpg");
            // Taps create, records the dialog text and dismisses it, so each call shows the next
            // missing item.
            string Alert()
            {
                Screen.Tap("createProfile");
                string dialog = Screen.Dialog;
                Screen.Answer("Ok");
                return dialog;
            }

            // With permissions refused, the pick fails and the form still lacks a photo.
            DeviceState.AllowPermissions = false;
            Screen.Tap("profileImage");
            Assert.Contains("Please set your Profile Photo", Alert());
            DeviceState.AllowPermissions = true;
            Screen.Tap("profileImage");
            Assert.Contains("Please set your Profile Nickname", Alert());
            Screen.Type("nickNameBox", "Erin");
            Assert.Contains("ValleTia! Privacy Policy", Alert());
            Screen.Tap("dataprotection");
            Assert.Contains("ValleTia! Terms of Service", Alert());
            // No user was created, since every attempt stopped at an alert.
            Assert.Null(BackendHost.Store.User("google|erin"));
        }

        [Fact]
        public void Privacy_policy_and_terms_labels_open_their_pages()
        {
            CreateProfileForm("frank");

            Screen.Tap("PPLabel");
            Screen.Tap("tosLabel");

            // The two pages open in the order their labels were tapped.
            Assert.Equal(new[] { "https://www.valletia.example/privacy-policy.html", "https://www.valletia.example/terms-of-service.html" }, Phone.OpenedUris);
        }

        [Fact]
        public void Profile_update_renames_and_uploads_the_resized_photo()
        {
            TestPhone.Launch();
            string userID = TestPhone.SignIn("alice", "Alice");
            byte[] photo = Photo(".png");
            Screen.Tab("Profile");

            Screen.Type("nickname", "Alicia");
            Screen.Tap("profileImage");
            Screen.Tap("updateButton");

            // The saved name changes only once the update has finished, so it marks the end of the
            // round trip.
            Assert.True(TestPhone.WaitFor(() => (string)Saved("Name") == "Alicia"), Screen.Show());
            Assert.Equal("Alicia", BackendHost.Store.User(userID).Name);
            // A PNG pick stays PNG after shrinking.
            AssertUploaded320x240(userID + ".png", SKEncodedImageFormat.Png);
            Assert.Equal(photo, (byte[])Saved("ProfileImage"));

            // A second Update without a new pick keeps the photo.
            Screen.Tap("updateButton");
            // Pending work must finish before the check, or an unfinished update could still
            // change the saved photo.
            Screen.RunUntilIdle();
            Assert.Equal(photo, (byte[])Saved("ProfileImage"));
        }

        [Fact]
        public void Update_is_disabled_while_offline()
        {
            TestPhone.Launch();
            TestPhone.SignIn("alice");
            Screen.Tab("Profile");

            Screen.SetNetwork(false);
            Assert.False(TestPhone.Find<Button>("updateButton").IsEnabled);
            // The button follows the network state in both directions, not just on the first
            // change.
            Screen.SetNetwork(true);
            Assert.True(TestPhone.Find<Button>("updateButton").IsEnabled);
        }

        [Fact]
        public void Logout_disconnects_signs_out_clears_the_saved_user_and_shows_Login()
        {
            TestPhone.Launch();
            TestPhone.SignIn("alice");
            // Both hubs must be connected first, or their disconnected state after logout would
            // prove nothing.
            Assert.True(TestPhone.WaitFor(() => State(App.ChatService) == ConnectionState.Connected && State(App.VoteService) == ConnectionState.Connected));
            Screen.Tab("Profile");

            Screen.Tap("logoutButton");

            Assert.True(TestPhone.WaitFor(() => TestPhone.Page is Login && ButtonsShown), Screen.Show());
            Assert.Equal(ConnectionState.Disconnected, State(App.ChatService));
            Assert.Equal(ConnectionState.Disconnected, State(App.VoteService));
            Assert.Null(BackendManager.DefaultManager.CurrentClient.CurrentUser);
            // A relaunch without a reset still shows the login buttons, so the saved user was
            // cleared and the app does not sign in again.
            TestPhone.Launch(freshPhone: false);
            Assert.True(ButtonsShown, Screen.Show());
            Assert.Null(Saved("UserID"));
            Assert.Null(Saved("Name"));
            Assert.Null(Saved("ProfileImage"));
        }
    }
}
