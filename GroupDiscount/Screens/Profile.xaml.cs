/*
 * Lets the signed-in user change their display name and profile picture, and sign out. The
 * constructor fills the name and any cached image from Application.Current.Properties. It also
 * wires a tap on the image that checks or requests photo access and stores the picked photo in the
 * shared fields filePath, type and photoStream. The update handler reads those fields: if a photo
 * was picked, it caches the bytes and uploads a resized copy, then sends the name and image name
 * to the backend. Logout disconnects both hub services, clears the stored user properties and
 * replaces the main page with a login page.
 */
using FFImageLoading.Work;
using GroupDiscount.DataManagers;
using GroupDiscount.Services;
using Microsoft.AspNet.SignalR.Client;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GroupDiscount.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Profile : ContentPage
    {
        /// <summary>
        /// filePath, type and photoStream are set together by the tap handler and stay null until a
        /// photo is picked; okButton_Clicked treats a non-null photoStream as the signal to upload.
        /// </summary>
        private String filePath;
        private MediaFile photo;
        /// <summary>
        /// Holds the file extension including the dot, for example "/pics/me.jpg" gives ".jpg".
        /// </summary>
        private string type;
        private Stream photoStream;
        /// <summary>
        /// Both services are taken from App when the page is built and are used only by logout.
        /// </summary>
        ChatServices _chatServices = App.ChatService;
        VoteServices voteServices = App.VoteService;
        public Profile()
        {
            InitializeComponent();

            // Enables the update button only while a connection exists; this handler runs only
            // when connectivity changes, so OnAppearing sets the initial state.
            CrossConnectivity.Current.ConnectivityChanged += delegate (
            object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs args) {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    updateButton.IsEnabled = false;
                    return;
                }
                updateButton.IsEnabled = true;
                
            };

            // Name is read without a ContainsKey check, so it must already be stored; ProfileImage
            // is optional and checked first.
            nickname.Text = Application.Current.Properties["Name"].ToString();
            if (Application.Current.Properties.ContainsKey("ProfileImage"))
            {
                // The factory builds a new MemoryStream over the cached bytes each time the image
                // loads, so the source can be read more than once.
                profileImage.Source = ImageSource.FromStream(() => new MemoryStream((byte[])Application.Current.Properties["ProfileImage"]));
            }
            profileImageShadow.Source = ImageSource.FromResource("GroupDiscount.Resources.shadows.png");
            TapGestureRecognizer mediaSelect = new TapGestureRecognizer();
            // Plays a shrink-and-restore animation, then makes sure photo access is granted before
            // opening the picker.
            mediaSelect.Tapped += async (s, e) =>
            {
                //Animate Loading
                await Task.WhenAll(profileImageShadow.ScaleTo(0.8, 200, Easing.BounceIn), profileImage.ScaleTo(0.85, 200, Easing.BounceIn));
                //Animate Loaded
                profileImage.ScaleTo(1, 200, Easing.BounceOut);
                await profileImageShadow.ScaleTo(1, 200, Easing.BounceOut);
                // Android checks the Storage permission and other platforms check Photos, so only
                // one permission is ever checked or requested per tap.
                PermissionStatus status = PermissionStatus.Denied;
                if (Device.RuntimePlatform == Device.Android)
                {
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                }
                else
                {
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
                }
                if (status != PermissionStatus.Granted)
                {
                    Dictionary<Plugin.Permissions.Abstractions.Permission, PermissionStatus> results = new Dictionary<Plugin.Permissions.Abstractions.Permission, PermissionStatus>();
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    }
                    else
                    {
                        results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos);
                    }
                    // Passes when the results hold a Granted entry for Storage or for Photos; for
                    // example, Android returning {Storage: Granted} passes. If access is refused,
                    // nothing is picked and any earlier pick stays in the fields.
                    if ((results.Where(i => i.Key == Plugin.Permissions.Abstractions.Permission.Storage).ToList().Any() && results.Where(i => i.Key == Plugin.Permissions.Abstractions.Permission.Storage).First().Value == PermissionStatus.Granted) || (results.Where(i => i.Key == Plugin.Permissions.Abstractions.Permission.Photos).ToList().Any() && results.Where(i => i.Key == Plugin.Permissions.Abstractions.Permission.Photos).First().Value == PermissionStatus.Granted))
                    {
                        await CrossMedia.Current.Initialize();
                        photo = await CrossMedia.Current.PickPhotoAsync();
                        if (photo != null)
                        {
                            type = photo.Path.Substring(photo.Path.LastIndexOf('.'));
                            filePath = photo.Path;
                            // photoStream is kept for the later upload, while the image source
                            // below opens its own stream from the photo so the two reads do not
                            // share a position.
                            photoStream = photo.GetStream();
                            profileImage.Source = ImageSource.FromStream(() => photo.GetStream());
                        }
                    }
                }
                else
                {
                    // Same pick path as after a successful request, used when access was already
                    // granted.
                    await CrossMedia.Current.Initialize();
                    photo = await CrossMedia.Current.PickPhotoAsync();
                    if (photo != null)
                    {
                        type = photo.Path.Substring(photo.Path.LastIndexOf('.'));
                        filePath = photo.Path;
                        photoStream = photo.GetStream();
                        profileImage.Source = ImageSource.FromStream(() => photo.GetStream());
                    }
                }
            };
            profileImage.GestureRecognizers.Add(mediaSelect);
            Title = "Profile";

            BackgroundColor = Color.FromRgb(255, 196, 9);

            profileRoot.BackgroundColor = Color.FromRgb(255, 196, 9);
        }
        /// <summary>
        /// Does nothing when nickname.Text is null. For UserID 42 and a ".png" pick, imageName is
        /// "42.png"; without a pick it is sent as an empty string.
        /// </summary>
        private async void okButton_Clicked(object sender, EventArgs e)
        {
            if (nickname.Text != null)
            {
                IDictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add(new KeyValuePair<string, string>("userID", Application.Current.Properties["UserID"].ToString()));
                parameters.Add(new KeyValuePair<string, string>("name", nickname.Text));
                string imageName = "";
                if (photoStream != null)
                {
                    imageName = Application.Current.Properties["UserID"].ToString() + type;
                }
                parameters.Add(new KeyValuePair<string, string>("imageName", imageName));
                if (photoStream != null)
                {
                    // A single Read fills the whole buffer only when the stream returns every byte
                    // in one call; this also needs Length, so the stream must be seekable. It reads
                    // from the start, so a second Update without a new pick reads the photo again.
                    photoStream.Position = 0;
                    byte[] bytes = new byte[photoStream.Length];
                    photoStream.Read(bytes, 0, (int)photoStream.Length);
                    // Caches the full-size original so the constructor can show it the next time
                    // the page opens.
                    Application.Current.Properties["ProfileImage"] = bytes;
                    // The upload uses a 320x240 copy made by the platform resizer from the file
                    // path, not the cached bytes.
                    var file = DependencyService.Get<IImageResizer>().ResizeImage(filePath, 320, 240);
                    Stream stream = new MemoryStream(file);
                    HttpClient client = new HttpClient();
                    // The current user's mobile service token authenticates the upload request.
                    client.DefaultRequestHeaders.Add("X-ZUMO-AUTH", BackendManager.DefaultManager.CurrentClient.CurrentUser.MobileServiceAuthenticationToken);
                    MultipartFormDataContent content = new MultipartFormDataContent();
                    // The form part is named profileImage, and its file name matches the imageName
                    // sent in the PUT below.
                    content.Add(new StreamContent(stream), "profileImage", Application.Current.Properties["UserID"].ToString() + type);
                    await client.PostAsync(Constants.ApplicationURL + "/api/ProfileImages", content);
                }
                // The image upload is awaited before this PUT, and the local Name is updated only
                // after the PUT returns.
                await BackendManager.DefaultManager.CurrentClient.InvokeApiAsync<string>("User", System.Net.Http.HttpMethod.Put, parameters);
                Application.Current.Properties["Name"] = nickname.Text;
            }
        }
        /// <summary>
        /// Reads Length bytes from the stream's current position in a single Read, so the same
        /// limits as in okButton_Clicked apply.
        /// </summary>
        public static byte[] StreamToByteArray(Stream inputStream)
        {
            byte[] total_stream = new byte[inputStream.Length];
            inputStream.Read(total_stream, 0, (int)inputStream.Length);
            return total_stream;
        }
        public async Task<ObservableCollection<UserAttractionInterest>> getChatGroups()
        {
            // true.ToString() passes the string "True" as the argument.
            return await BackendManager.DefaultManager.getCurrentUserInterests(true.ToString());
        }
        /// <summary>
        /// Sets the button state each time the page appears, because the connectivity event reports
        /// only changes.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!CrossConnectivity.Current.IsConnected)
            {
                updateButton.IsEnabled = false;
                return;
            }
            updateButton.IsEnabled = true;
        }
        /// <summary>
        /// Disconnects both hubs before removing their tokens, then signs out of the authenticator
        /// and clears the three stored user keys.
        /// </summary>
        private async void LogoutButton_Clicked(object sender, EventArgs e)
        {
            await _chatServices.Disconnect();
            await voteServices.Disconnect();
            _chatServices.removeToken();
            voteServices.removeToken();
            await App.Authenticator.Unauthenticate();
            Application.Current.Properties.Remove("UserID");
            Application.Current.Properties.Remove("Name");
            Application.Current.Properties.Remove("ProfileImage");

            // Saves the cleared properties so the removed user data is also gone from the stored
            // properties after a restart.
            await Application.Current.SavePropertiesAsync();

            // Replaces the whole navigation stack, so the profile page cannot be reached by going
            // back.
            Application.Current.MainPage = new NavigationPage(new Login(null, null))
            {
                BarTextColor = Color.FromRgb(47, 85, 151),
                BarBackgroundColor = Color.FromRgb(31, 78, 121)
            };
        }
    }
}
