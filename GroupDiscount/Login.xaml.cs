/*
 * Runs the sign-in and first-profile screen. When a user ID is already stored, the constructor
 * restores backend access from the stored token, refreshes it when online, and replaces the main
 * page with the tabbed page, returning before any form handlers are attached. Otherwise Google
 * sign-in (loginButton_Clicked) or Facebook sign-in (TapGestureRecognizer_Tapped, then
 * LoggedInOnFacebook) saves the token, looks the user up through the User API, and either opens
 * the tabs or reveals the create-profile form. That form fills shared fields (userID, photo data,
 * checkbox flags) that okButton_Clicked validates before uploading the photo and creating the user
 * record.
 */
using GroupDiscount.DataManagers;
using GroupDiscount.DataObjects;
using GroupDiscount.Screens;
using GroupDiscount.Services;
using Microsoft.AppCenter.Analytics;
using Microsoft.WindowsAzure.MobileServices;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace GroupDiscount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        // Define a authenticated user.
        private string userID;
        /// <summary>
        /// Result of Google authentication; LoggedInOnFacebook takes its own parameter of the same
        /// name, which hides this field inside that method.
        /// </summary>
        private MobileServiceUser mobileUser;
        /// <summary>
        /// Shared backend manager; setAccess must be called on it before its CurrentClient is used
        /// for the User API.
        /// </summary>
        private BackendManager backendManager = BackendManager.DefaultManager;
        /// <summary>
        /// Set once a photo is picked; okButton_Clicked refuses to continue until it is true.
        /// </summary>
        private bool profileImageSetup = false;
        /// <summary>
        /// Checkbox states flipped by taps on the two checkbox images; both must be true before
        /// okButton_Clicked submits the profile.
        /// </summary>
        private bool dataprotectionchecked = false;
        private bool termsandconditionschecked = false;
        /// <summary>
        /// Re-entry guard for the photo tap handler, so a second tap during the animation,
        /// permission prompts or picker is ignored until the handler finishes.
        /// </summary>
        private bool settingPhoto = false;
        /// <summary>
        /// filePath, type, photo and photoStream are filled together by the photo picker and read
        /// later by okButton_Clicked: the path feeds the resizer, type gives the uploaded file's
        /// extension and the stream supplies the bytes stored locally.
        /// </summary>
        private string filePath;
        private MediaFile photo;
        private string type;
        private System.IO.Stream photoStream;
        /// <summary>
        /// Service instances copied from App in the constructor.
        /// </summary>
        private ChatServices _chatServices;
        private VoteServices _voteServices;
        
        /// <summary>
        /// Awaits the backend's current-user interest lookup with the argument "True"; nothing else
        /// happens here.
        /// </summary>
        public async Task getChatGroups()
        {
            await backendManager.getCurrentUserInterests("True");
        }
        /// <summary>
        /// groupid and attraction are forwarded to GDTabbedPage only on the automatic sign-in path;
        /// the manual sign-in paths open the tabs with nulls.
        /// </summary>
        public Login(string groupid, Attraction attraction)
        {
            _chatServices = App.ChatService;
            _voteServices = App.VoteService;

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            loginRoot.BackgroundColor = Color.FromRgb(255, 196, 9);
            BackgroundColor = Color.FromRgb(255, 196, 9);
            dataprotection.Source = ImageSource.FromResource("GroupDiscount.Resources.unchecked_checkbox.png");
            termsandconditions.Source = ImageSource.FromResource("GroupDiscount.Resources.unchecked_checkbox.png");
            googleSignIn.Source = ImageSource.FromResource("GroupDiscount.Resources.signingoogle.png");
            // Tracked on every construction of this page, including automatic sign-ins that never
            // show the form.
            Analytics.TrackEvent("Started App");
            facebookSignIn.Source = ImageSource.FromResource("GroupDiscount.Resources.signinfacebook.png");

            var tosTap = new TapGestureRecognizer();
            tosTap.Tapped += OpenToS_Tapped;
            var ppTap = new TapGestureRecognizer();
            ppTap.Tapped += OpenPP_Tapped;

            tosLabel.GestureRecognizers.Add(tosTap);
            PPLabel.GestureRecognizers.Add(ppTap);

            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                // The iOS title is three points above the platform's Medium size, e.g. if Medium
                // resolves to 16 the title becomes 19.
                LoginTitle.FontSize = Device.GetNamedSize(NamedSize.Medium, LoginTitle) + 3;
            }
            profileImageShadow.Source = ImageSource.FromResource("GroupDiscount.Resources.shadows.png");
            profileImage.Source = ImageSource.FromResource("GroupDiscount.Resources.profilePlaceholder.png");

            // UserID is written only after a user lookup or profile creation succeeds, and
            // AccessToken is always saved before it, so finding UserID means both keys can be read
            // below.
            if (Application.Current.Properties.ContainsKey("UserID"))
            {
                // Restores the backend identity before any API call, so the refresh and the tabs
                // work without a new sign-in.
                backendManager.setAccess(Application.Current.Properties["UserID"].ToString(), Application.Current.Properties["AccessToken"].ToString());
                googleSignIn.IsVisible = false;
                // Both sign-in buttons are hidden and the spinner shown while the tabs are
                // prepared.
                SpinningWheel.IsVisible = true;
                SpinningWheel.IsRunning = true;
                facebookSignIn.IsVisible = false;

                if (CrossConnectivity.Current.IsConnected)
                {
                    // Refresh the stored token from the UI thread, as its ban alert and Login swap
                    // touch the UI. The continuation runs on a pool
                    // thread, so the MainPage swap is sent to the main thread. The tabs open only
                    // when the refresh returns true. On false the page stays on the spinner with
                    // both sign-in buttons hidden.
                    BackendManager.DefaultManager.refreshToken()
                    .ContinueWith(async (result) =>
                    {
                        // result is the finished refresh task, so awaiting it only reads its
                        // value; a faulted refresh rethrows here inside the continuation rather
                        // than in the constructor, and the tabs are not opened.
                        if (await result)
                        {
                            GDTabbedPage gDTabbedPage = new GDTabbedPage(groupid, attraction)
                            {
                                BarTextColor = Color.FromHex("#2f5597"),
                            };
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                Application.Current.MainPage = new NavigationPage(gDTabbedPage);
                            });
                        }
                    });
                }
                else
                {
                    // Offline branch: no refresh is attempted and the tabs open straight away with
                    // the stored token.
                    GDTabbedPage gDTabbedPage = new GDTabbedPage(groupid, attraction)
                    {
                        BarTextColor = Color.FromHex("#2f5597"),
                    };
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage = new NavigationPage(gDTabbedPage);
                    });
                }

                // Returning here skips the form setup below, so none of the checkbox or photo tap
                // handlers are attached on this path.
                return;
            }

            // Reached only when no user ID is stored; the page stays as the sign-in form.
            NavigationPage.SetHasNavigationBar(this, false);
            loginRoot.BackgroundColor = Color.FromRgb(255, 196, 9);
            BackgroundColor = Color.FromRgb(255, 196, 9);
            dataprotection.Source = ImageSource.FromResource("GroupDiscount.Resources.unchecked_checkbox.png");
            termsandconditions.Source = ImageSource.FromResource("GroupDiscount.Resources.unchecked_checkbox.png");
            googleSignIn.Source = ImageSource.FromResource("GroupDiscount.Resources.signingoogle.png");

            profileImageShadow.Source = ImageSource.FromResource("GroupDiscount.Resources.shadows.png");
            profileImage.Source = ImageSource.FromResource("GroupDiscount.Resources.profilePlaceholder.png");

            // Each checkbox tap flips its flag and swaps the image to match, so flag and image
            // always agree; starting from false, one tap checks and a second unchecks.
            var tap = new TapGestureRecognizer();
            tap.Tapped += async (s, e) =>
            {
                if (!dataprotectionchecked)
                {
                    dataprotectionchecked = true;
                    dataprotection.Source = ImageSource.FromResource("GroupDiscount.Resources.checked_checkbox.png");
                }
                else
                {
                    dataprotectionchecked = false;
                    dataprotection.Source = ImageSource.FromResource("GroupDiscount.Resources.unchecked_checkbox.png");
                }
            };

            dataprotection.GestureRecognizers.Add(tap);

            var tap2 = new TapGestureRecognizer();
            tap2.Tapped += async (s, e) =>
            {
                if (!termsandconditionschecked)
                {
                    termsandconditionschecked = true;
                    termsandconditions.Source = ImageSource.FromResource("GroupDiscount.Resources.checked_checkbox.png");
                }
                else
                {
                    termsandconditionschecked = false;
                    termsandconditions.Source = ImageSource.FromResource("GroupDiscount.Resources.unchecked_checkbox.png");
                }
            };

            termsandconditions.GestureRecognizers.Add(tap2);

            var tap3 = new TapGestureRecognizer();
            // Photo picker tap: plays a press animation, checks or requests the platform
            // permission, then lets the user pick a photo for the profile.
            tap3.Tapped += async (s, e) =>
            {
                // Ignores taps while a previous one is still running.
                if (settingPhoto)
                    return;

                settingPhoto = true;

                // Image and shadow shrink together over 200 ms; the image's grow-back is not
                // awaited, so it runs alongside the awaited shadow grow-back and the whole press
                // takes about 400 ms.
                await Task.WhenAll(profileImageShadow.ScaleTo(0.8, 200, Easing.BounceIn), profileImage.ScaleTo(0.85, 200, Easing.BounceIn));
                profileImage.ScaleTo(1, 200, Easing.BounceOut);
                await profileImageShadow.ScaleTo(1, 200, Easing.BounceOut);

                // Android checks storage permission, other platforms photo permission; the default
                // Denied is always overwritten by one of the checks.
                PermissionStatus status = PermissionStatus.Denied;

                if (Device.RuntimePlatform == Device.Android)
                {
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                }
                else
                {
                    status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Photos);
                }

                // Not yet granted: on iOS an earlier denial only produces an alert, as the handler
                // does not ask again there; any other status leads to a permission request.
                if (status != PermissionStatus.Granted)
                {
                    if (status == PermissionStatus.Denied && Device.RuntimePlatform == Device.iOS)
                    {
                        await DisplayAlert("Change ValleTia! Settings", "You have already denied ValleTia! access to your photos. " +
                            "If you want to reverse that, go to ValleTia! settings on your iPhone and change the Photos setting to Read and Write.", "Ok");
                        settingPhoto = false;
                        return;
                    }

                    // The branches below test Storage first, then Photos, matching whichever
                    // permission was requested; a result that is not Granted skips both, and the
                    // tap ends with no photo.
                    var results = new Dictionary<Permission, PermissionStatus>();
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
                    }
                    else
                    {
                        results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Photos);
                    }

                    //Best practice to always check that the key exists
                    if (results.ContainsKey(Permission.Storage) && results[Permission.Storage] == PermissionStatus.Granted)
                    {
                        // Initialize the picker.
                        await CrossMedia.Current.Initialize();

                        // Select a photo.
                        photo =
                            await CrossMedia.Current.PickPhotoAsync();
                        // Detect whether a photo has been taken.
                        if (photo != null)
                        {
                            // type keeps the extension with its dot, e.g. a path ending in
                            // holiday.jpg gives ".jpg".
                            type = photo.Path.Substring(photo.Path.LastIndexOf('.'));
                            filePath = photo.Path;
                            // photoStream is opened once here for okButton_Clicked, while the
                            // image source lambda opens a fresh stream from the photo field each
                            // time the image loads.
                            photoStream = photo.GetStream();
                            profileImage.Source = ImageSource.FromStream(() =>
                            {
                                // Convert the photo
                                // as a stream.
                                return photo.GetStream();
                            });

                            // A cancelled picker returns null, which skips this block and leaves
                            // type, filePath, photoStream and profileImageSetup as they were.
                            profileImageSetup = true;
                        }
                    }
                    else if (results.ContainsKey(Permission.Photos) && results[Permission.Photos] == PermissionStatus.Granted)
                    {
                        // Initialize the picker.
                        await CrossMedia.Current.Initialize();

                        // Select a photo.
                        photo =
                            await CrossMedia.Current.PickPhotoAsync();
                        // Detect whether a photo has been taken.
                        if (photo != null)
                        {
                            // Same steps as the Storage branch, reached when photo permission was
                            // the one requested and granted.
                            type = photo.Path.Substring(photo.Path.LastIndexOf('.'));
                            filePath = photo.Path;
                            photoStream = photo.GetStream();
                            profileImage.Source = ImageSource.FromStream(() =>
                            {
                                // Convert the photo
                                // as a stream.
                                return photo.GetStream();
                            });

                            profileImageSetup = true;
                        }
                    }
                }
                else
                {
                       // Initialize the picker.
                       await CrossMedia.Current.Initialize();

                      // Select a photo.
                      photo =
                          await CrossMedia.Current.PickPhotoAsync();
                       // Detect whether a photo has been taken.
                       if (photo != null)
                       {
                           // Permission was already granted, so the picker opens without any
                           // request.
                           type = photo.Path.Substring(photo.Path.LastIndexOf('.'));
                           filePath = photo.Path;
                           photoStream = photo.GetStream();
                           profileImage.Source = ImageSource.FromStream(() =>
                           {
                               // Convert the photo
                               // as a stream.
                               return photo.GetStream();
                           });

                           profileImageSetup = true;
                       }
                }
                
                // Cleared at the end of the handler so the next tap can start; the iOS denial path
                // clears it before its own early return.
                settingPhoto = false;
            };
            profileImage.GestureRecognizers.Add(tap3);
            Title = "  Group Discount";
            Icon = null;
        }

        /// <summary>
        /// Opens the privacy policy page in the system browser; wired to PPLabel in the
        /// constructor.
        /// </summary>
        void OpenPP_Tapped(object sender, EventArgs e)
        {
            Device.OpenUri(
                    new Uri("https://www.valletia.example/privacy-policy.html"));
        }

        /// <summary>
        /// Opens the terms of service page in the system browser; wired to tosLabel in the
        /// constructor.
        /// </summary>
        void OpenToS_Tapped(object sender, EventArgs e)
        {
            Device.OpenUri(
                      new Uri("https://www.valletia.example/terms-of-service.html"));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Google sign-in handler. Hides both sign-in buttons while authenticating; each failing
        /// path shows them again so the user can retry.
        /// </summary>
        async void loginButton_Clicked(object sender, EventArgs e)
        {
            googleSignIn.IsVisible = false;
            facebookSignIn.IsVisible = false;

            // Authenticate the user.
            try
            {
                // Without an authenticator, mobileUser is not assigned here; if the field is still
                // null, the next line throws and the catch treats it as a failed sign-in.
                if (App.Authenticator != null)
                    mobileUser = await App.Authenticator.AuthenticateGoogle(Constants.ApplicationURL);

                BackendManager.DefaultManager.setAccess(mobileUser.UserId, mobileUser.MobileServiceAuthenticationToken);

                // Only the token is saved at this point; UserID is saved once the lookup or
                // profile creation completes, so an interrupted sign-in does not trigger automatic
                // sign-in on the next launch.
                Application.Current.Properties["AccessToken"] = mobileUser.MobileServiceAuthenticationToken;
                await Application.Current.SavePropertiesAsync();

                userID = mobileUser.UserId;
            }
            catch (Exception)
            {
                // Any exception from authentication, setAccess or saving counts as a failed
                // sign-in.
                userID = null;
            }

            if (userID != null)
            {
                IDictionary<string, string> parameters = new Dictionary<string, string>()
                {
                    {"userID", userID },
                    { "tablename", "Users" }
                };

                // Looks the user up in the Users table through the User API; only the first result
                // is used.
                ObservableCollection<User> users = await backendManager.CurrentClient.InvokeApiAsync<ObservableCollection<User>>("User", HttpMethod.Get, parameters, System.Threading.CancellationToken.None);
                if (users.Count > 0)
                {
                    // A banned user gets the alert and the sign-in buttons back, and nothing about
                    // them is stored beyond the token already saved.
                    if (users[0].Banned)
                    {
                        await DisplayAlert("You cannot use ValleTia!", "We are sorry to inform you that someone has reported you for unnaceptable behaviour and you are therefore banned from using ValleTia!. If you belive you are being treated unfairly, send us an email to support@valletia.example.", "OK");
                        background.IsVisible = true;
                        googleSignIn.IsVisible = true;
                        facebookSignIn.IsVisible = true;
                        return;
                    }
                    // Copies the profile into local properties, which the constructor checks on
                    // the next launch.
                    Application.Current.Properties["UserID"] = users[0].UserID;
                    Application.Current.Properties["Name"] = users[0].Name;
                    Application.Current.Properties["ProfileImage"] = users[0].ProfileImage;
                    await Application.Current.SavePropertiesAsync();
                    // Manual sign-in opens the tabs with no group or attraction, and with white
                    // bar text instead of the blue used on automatic sign-in.
                    Application.Current.MainPage = new NavigationPage(new GDTabbedPage(null, null))
                    {
                        BarTextColor = Color.White,
                    };
                }
                else
                {
                    // No record exists: the sign-in background and buttons give way to the
                    // create-profile form, which okButton_Clicked submits.
                    NavigationPage.SetHasNavigationBar(this, true);
                    Analytics.TrackEvent("Accessed Create Profile.");

                    background.IsVisible = false;
                    googleSignIn.IsVisible = false;
                    facebookSignIn.IsVisible = false;

                    nicknameShadow.IsVisible = true;
                    nickname.IsVisible = true;
                    nickNameLabel.IsVisible = true;
                    createProfileLayout.IsVisible = true;
                    profileImage.IsVisible = true;
                    profileImageShadow.IsVisible = true;
                }
            }
            else
            {
                // Failed sign-in: the sign-in screen is restored for another attempt.
                background.IsVisible = true;
                googleSignIn.IsVisible = true;
                facebookSignIn.IsVisible = true;
            }
        }

        /// <summary>
        /// Validates the form in a fixed order (photo, nickname, privacy checkbox, terms checkbox)
        /// and stops at the first missing item with an alert.
        /// </summary>
        async void okButton_Clicked(object sender, EventArgs e)
        {
            if (!profileImageSetup)
            {
                await DisplayAlert("Please set your Profile Photo", "A profile photo is needed for the group conversation, please select one from your photos", "Ok");
                return;
            }

            // Null and empty text are rejected; whitespace-only text passes.
            if ((nickNameBox.Text == null) || (nickNameBox.Text == ""))
            {
                await DisplayAlert("Please set your Profile Nickname", "A profile nickname is needed for the group conversation.", "Ok");
                return;
            }

            if (dataprotectionchecked == false)
            {
                await DisplayAlert("ValleTia! Privacy Policy", "Please confirm that you have read ValleTia! Privacy Policy", "Ok");
                return;
            }

            if (termsandconditionschecked == false)
            {
                await DisplayAlert("ValleTia! Terms of Service", "Please confirm that you agree with ValleTia! Terms of Service", "Ok");
                return;
            }

            if (nickNameBox.Text != null)
            {
                // provider is sent as "1"; imageName joins userID and the extension, e.g. userID
                // u1 and type .png give u1.png, which matches the uploaded file name.
                IDictionary<string, string> parameters = new Dictionary<string, string>()
                {
                    {"userID", userID },
                    { "provider", "1" },
                    {"name", nickNameBox.Text },
                    {"imageName", userID + type }
                };

                // Reads the full original photo into memory for the local copy stored under
                // ProfileImage; the uploaded image is a separate resized one.
                var photoStreamAsByteArray = new byte[photoStream.Length];
                photoStream.Read(photoStreamAsByteArray, 0, (int)photoStream.Length);

                // The platform resizer works from the picked file's path, with 320 and 240 as its
                // size arguments.
                var resisedImageAsByteArray = DependencyService.Get<IImageResizer>().ResizeImage(filePath, 320, 240);
                var resisedImageAsStream = new System.IO.MemoryStream(resisedImageAsByteArray);

                HttpClient client = new HttpClient();
                // X-ZUMO-AUTH carries the current user's mobile service token, because this
                // separate HttpClient does not share the mobile client's authentication.
                client.DefaultRequestHeaders.Add("X-ZUMO-AUTH", BackendManager.DefaultManager.CurrentClient.CurrentUser.MobileServiceAuthenticationToken);
                MultipartFormDataContent form = new MultipartFormDataContent();
                form.Add(new StreamContent(resisedImageAsStream), "profileImage", userID + type);
                var response = await client.PostAsync(Constants.ApplicationURL + "/api/ProfileImages", form);

                // Creates the user record after the upload request; the string reply is discarded.
                _ = await backendManager.CurrentClient.InvokeApiAsync<string>("User", HttpMethod.Post, parameters, System.Threading.CancellationToken.None);

                // Saving UserID here makes the constructor sign in automatically on the next
                // launch.
                Application.Current.Properties["UserID"] = userID;
                Application.Current.Properties["Name"] = nickNameBox.Text;
                Application.Current.Properties["ProfileImage"] = photoStreamAsByteArray;
                await Application.Current.SavePropertiesAsync();
                // Notification registration is requested before the tag update below, which runs
                // only if an InstallationID is already stored.
                DependencyService.Get<Dependency_Interfaces.RegisterNotificationHub>().Register();

                if (Application.Current.Properties.ContainsKey("InstallationID"))
                {
                    // Tags the stored installation with the user ID, e.g. Id i1 gets tag u1.
                    IDictionary<string, string> updateTags = new Dictionary<string, string>()
                    {
                        {"Id", Application.Current.Properties["InstallationID"].ToString()},
                        {"tag", userID }
                    };

                    _ = await backendManager.CurrentClient.InvokeApiAsync("UpdateTags", HttpMethod.Post, updateTags, System.Threading.CancellationToken.None);
                }
                Analytics.TrackEvent("Created Account.");
                // Sign-up is complete, so the tabs open with no group or attraction.
                Application.Current.MainPage = new NavigationPage(new GDTabbedPage(null, null))
                {
                    BarTextColor = Color.White,
                };
            }
        }

        void NickNameBox_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Facebook counterpart of loginButton_Clicked from the token step onward: it receives an
        /// already authenticated user, so a null user or a failing setAccess or save falls into the
        /// catch and restores the sign-in buttons.
        /// </summary>
        public async void LoggedInOnFacebook(MobileServiceUser mobileUser)
        {
            try
            {
                BackendManager.DefaultManager.setAccess(mobileUser.UserId, mobileUser.MobileServiceAuthenticationToken);
                Application.Current.Properties["AccessToken"] = mobileUser.MobileServiceAuthenticationToken;
                await Application.Current.SavePropertiesAsync();

                userID = mobileUser.UserId;
            }
            catch (Exception)
            {
                userID = null;
            }

            if (userID != null)
            {
                IDictionary<string, string> parameters = new Dictionary<string, string>()
                {
                    {"userID", userID },
                    {"tablename", "Users" }
                };

                // Same lookup, ban check and branch as the Google path, using only the first
                // matching user.
                ObservableCollection<User> users = await backendManager.CurrentClient.InvokeApiAsync<ObservableCollection<User>>("User", HttpMethod.Get, parameters, System.Threading.CancellationToken.None);
                if (users.Count > 0)
                {
                    if (users[0].Banned)
                    {
                        await DisplayAlert("You cannot use ValleTia!", "We are sorry to inform you that someone has reported you for unnaceptable behaviour and you are therefore banned from using ValleTia!. If you belive you are being treated unfairly, send us an email to support@valletia.example.", "OK");
                        background.IsVisible = true;
                        googleSignIn.IsVisible = true;
                        facebookSignIn.IsVisible = true;
                        return;
                    }
                    // Stores the existing profile locally so the next launch signs in
                    // automatically.
                    Application.Current.Properties["UserID"] = users[0].UserID;
                    Application.Current.Properties["Name"] = users[0].Name;
                    Application.Current.Properties["ProfileImage"] = users[0].ProfileImage;
                    await Application.Current.SavePropertiesAsync();
                    Application.Current.MainPage = new NavigationPage(new GDTabbedPage(null, null))
                    {
                        BarTextColor = Color.White,
                    };
                }
                else
                {
                    // No record exists: show the create-profile form in place of the sign-in
                    // controls.
                    NavigationPage.SetHasNavigationBar(this, true);
                    Analytics.TrackEvent("Accessed Create Profile.");

                    background.IsVisible = false;
                    googleSignIn.IsVisible = false;
                    facebookSignIn.IsVisible = false;

                    nicknameShadow.IsVisible = true;
                    nickname.IsVisible = true;
                    nickNameLabel.IsVisible = true;
                    createProfileLayout.IsVisible = true;
                    profileImage.IsVisible = true;
                    profileImageShadow.IsVisible = true;
                }
            }
            else
            {
                background.IsVisible = true;
                googleSignIn.IsVisible = true;
                facebookSignIn.IsVisible = true;
            }
        }

        /// <summary>
        /// Starts Facebook sign-in after hiding both buttons, handing this page to the
        /// authenticator along with the application URL.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            googleSignIn.IsVisible = false;
            facebookSignIn.IsVisible = false;
            if (App.Authenticator != null)
                App.Authenticator.AuthenticateFacebook(Constants.ApplicationURL, this);
        }
    }
}
