/*
 * Lists attractions and lets the user register interest in one of them with a group size and a
 * date range. GetAttractions picks the data source: search text first, otherwise the selected
 * filters. It calls searchData or getFilteredData, which take rows from backendManager, add an
 * image from the local image cache or the backend, store each attraction in App.Database, and
 * return the list for UpdateMenu. The info card, the registration card and the gray overlay each
 * have a shadow copy that is faded and moved in step with it. The onRegistration flag and
 * RegisterButton.IsEnabled track which dialog step is open, and every dismiss path resets both.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using FFImageLoading.Transformations;
using GroupDiscount.DataManagers;
using GroupDiscount.DataObjects;
using GroupDiscount.Dependency_Interfaces;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using View = Xamarin.Forms.View;

namespace GroupDiscount
{
    public partial class AttractionMenu : ContentPage
    {
        /// <summary>
        /// Shared backend instance used for every remote call on this page: search, filtered lists,
        /// single attraction fetches and the interest registration.
        /// </summary>
        BackendManager backendManager = BackendManager.DefaultManager;
        public AttractionMenu()
        {
            InitializeComponent();

            // Keeps the page content inside the iOS safe area insets; this has no effect on other
            // platforms.
            this.On<iOS>().SetUseSafeArea(true);

            // Routes connectivity changes from the plugin's static Current instance to
            // Current_ConnectivityChanged on this page.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;

            // A tap on the gray overlay closes the dialogs, but only while the info card is
            // showing; otherwise the tap does nothing.
            var dialogBackgroundTap = new TapGestureRecognizer();
            dialogBackgroundTap.Tapped += async (s, e) =>
            {
                if (AttractionInfo.IsVisible)
                {
                    // These fades are not awaited, so they run at the same time as the awaited
                    // shadow and card fades that follow.
                    GrayLayout.FadeTo(0, 200);
                    AttractionRegistration.FadeTo(0, 200);
                    AttractionRegistrationShadow.FadeTo(0, 200);

                    await AttractionInfoShadow.FadeTo(0, 100);
                    
                    await AttractionInfo.FadeTo(0, 200);
                    // Moving the card and its shadow back to 0 undoes any upward shift made by
                    // RegisterButton, so the next time the card opens it starts in its normal
                    // position.
                    AttractionInfo.TranslateTo(0, 0, 200);
                    AttractionInfoShadow.TranslateTo(0, 0, 200);

                    // Clears both registration markers so the next opening of the info card starts
                    // in the browsing state.
                    RegisterButton.IsEnabled = false;
                    onRegistration = false;

                    AttractionInfo.IsVisible = false;
                    AttractionInfoShadow.IsVisible = false;
                    AttractionBanner.StopAd();
                    AttractionRegistration.IsVisible = false;
                    AttractionRegistrationShadow.IsVisible = false;
                    GrayLayout.IsVisible = false;

                }
            };
            // RaiseChild moves a child to the top of the drawing order, so the order of these
            // calls sets the stacking. From bottom to top: overlay, info card, registration card,
            // filter panel. Each shadow sits just below its card.
            AttractionMenuRoot.RaiseChild(GrayLayout);
            GrayLayout.GestureRecognizers.Add(dialogBackgroundTap);

            AttractionMenuRoot.RaiseChild(AttractionInfoShadow);
            AttractionMenuRoot.RaiseChild(AttractionInfo);
            AttractionMenuRoot.RaiseChild(AttractionRegistrationShadow);
            AttractionMenuRoot.RaiseChild(AttractionRegistration);
            AttractionMenuRoot.RaiseChild(filterFrameShadow);
            AttractionMenuRoot.RaiseChild(FilterLayout);

            var removeFilter = new TapGestureRecognizer();
            removeFilter.Tapped += RemoveFilter_Tapped;
            // The same yellow is set on both the root layout and the page so no other color shows
            // around the layout.
            AttractionMenuRoot.BackgroundColor = Color.FromRgb(0xFF, 0xC4, 0x09);
            BackgroundColor = Color.FromRgb(0xFF, 0xC4, 0x09);

            var removeDiag = new TapGestureRecognizer();
            removeDiag.Tapped += RemoveDialog_Tapped;
            // Taps on the info card itself go to RemoveDialog_Tapped; taps on the overlay outside
            // it go to the handler above.
            AttractionInfo.GestureRecognizers.Add(removeDiag);

            // The map is built in code and added to MapLayout. Flags All with (.5, .5, 1, 1) makes
            // it fill the layout and stay centered.
            AddressMap = new Map();
            MapLayout.Children.Add(AddressMap);

            AbsoluteLayout.SetLayoutFlags(AddressMap, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(AddressMap, new Rectangle(.5, .5, 1, 1));

           

            // Opens the registration card. If the bottom of the info card would overlap it, the
            // card and its shadow slide up to clear it.
            RegisterButton.Clicked += (sender, e) =>
             {
                AttractionRegistration.IsVisible = true;
                AttractionRegistrationShadow.IsVisible = true;

                // Worked example: info card Y 100 and frame height 500 give a bottom of 600. With
                // the registration card at Y 450, both layers move up by 150 + 15 = 165.
                double YPosEndDialog = AttractionInfo.Y + AttractionInfoFrame.Height;
                double YPosRegisterDialog = AttractionRegistration.Y;

                if(YPosEndDialog> YPosRegisterDialog)
                {
                    AttractionInfo.TranslateTo(0, -(YPosEndDialog - YPosRegisterDialog + 15), 200);
                    AttractionInfoShadow.TranslateTo(0, -(YPosEndDialog - YPosRegisterDialog + 15), 200);
                }
                // The shadow stops at half opacity, while the card itself becomes fully opaque.
                AttractionRegistration.FadeTo(1, 200);
                AttractionRegistrationShadow.FadeTo(.5, 200);

                RegisterButton.IsEnabled = false;
                // Marks the registration step as open, so taps on the tiles are ignored until the
                // dialog is dismissed.
                onRegistration = true;
            };

            // The start date cannot be earlier than today.
            StartDate.MinimumDate = DateTime.Today;
            StartDate.DateSelected += (object sender, DateChangedEventArgs e) =>
            {
                // A start moved back lowers the minimum first, so it never lies above the new maximum.
                if (e.NewDate < e.OldDate)
                    EndDate.MinimumDate = e.NewDate.AddDays(1);
                // Keeps the end date between one and fourteen days after the start. For example, a
                // start on day D allows end dates from D+1 to D+14.
                EndDate.MaximumDate = e.NewDate.AddDays(14);
                EndDate.MinimumDate = e.NewDate.AddDays(1);
            } ;
            // Sets the first end-date range from the start picker's initial date. The handler
            // above only runs after the user changes the start date.
            EndDate.MinimumDate = StartDate.Date.AddDays(1);
            EndDate.MaximumDate = StartDate.Date.AddDays(14);

            // Confirms the registration, sends it to the backend, closes both cards, shows an
            // interstitial and reloads the list.
            ConfirmButton.Clicked += async (sender, e) =>
             {
                
                string label;
                label = "Minimum persons required for group price: ";
                // MinimumNumber.Text is expected to be the label followed by the number. Taking
                // the substring from label.Length - 1 keeps the trailing space, which int.Parse
                // accepts as leading whitespace. For example, "...pricing: 5" gives " 5", which
                // parses to 5. Text in any other format makes int.Parse throw a FormatException.
                if (int.Parse(NumberOfPeople.SelectedItem.ToString()) == int.Parse(MinimumNumber.Text.Substring(label.Length - 1)))
                {
                    // A size equal to the group minimum is treated as a possible mistake, and
                    // Cancel returns before anything is sent.
                    var response = await DisplayAlert("Do you really have " + int.Parse(MinimumNumber.Text.Substring(label.Length - 1)).ToString() + " people with you?", "This is already the number required for group pricing. Select only how many you are.", "Yes", "Cancel");
                    if (!response)
                        return;
                }


                // The attraction id is read from AttractionImage.StyleId, so whatever fills the
                // card must store the id there. The group size is sent as the picker's text.
                await backendManager.setUserInterest(AttractionImage.StyleId, NumberOfPeople.SelectedItem.ToString(), StartDate.Date, EndDate.Date);

                AttractionRegistrationShadow.FadeTo(0, 200);

                // The registration card fades first, then the info card and overlay. The overlay
                // fade is awaited so the views are hidden only after it finishes.
                await AttractionRegistration.FadeTo(0, 200);
                await AttractionInfoShadow.FadeTo(0, 100);
                AttractionInfo.FadeTo(0, 200);
                await GrayLayout.FadeTo(0, 200);
                
               
                AttractionInfo.IsVisible = false;
                AttractionInfoShadow.IsVisible = false;
                AttractionBanner.StopAd();
                AttractionRegistration.IsVisible = false;

                // A duration of 0 puts the cards back at their normal position at once, while they
                // are hidden.
                AttractionInfo.TranslateTo(0, 0, 0);
                AttractionInfoShadow.TranslateTo(0, 0, 0);

                // Resets the registration step so tile taps are handled again.
                onRegistration = false;

                GrayLayout.IsVisible = false;
                ConfirmButton.IsEnabled = false;

                DependencyService.Get<Interstitials>().DisplayInterstitial(0);
                // The grid is emptied here because the search branch of GetAttractions does not
                // clear it itself.
                attractionItems.RowDefinitions.Clear();
                attractionItems.Children.Clear();
                await GetAttractions();
            };

            var filterTap = new TapGestureRecognizer();
            filterTap.Tapped += FiltersGesture_Tapped;
            filterFrame.GestureRecognizers.Add(filterTap);

            NumberOfPeople.SelectedIndexChanged += NumberOfPeople_SelectedIndexChanged;

            Title = "Attractions";

            // Shows the banner and dummyButton when the ad event reports "loaded" and hides them
            // for any other result. The UI changes run on the main thread, and ForceLayout makes
            // the card and its shadow resize together.
            MessagingCenter.Subscribe<object, string>(this, "AdEvent", (sender, result) =>
            {
                if (result == "loaded")
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        AttractionBanner.IsVisible = true;
                        dummyButton.IsVisible = true;
                        AttractionInfo.ForceLayout();
                        AttractionInfoShadow.ForceLayout();
                    });
                else
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        dummyButton.IsVisible = false;
                        AttractionBanner.IsVisible = false;
                        AttractionInfo.ForceLayout();
                        AttractionInfoShadow.ForceLayout();
                    });

            }, null);

            // On iOS the controls are set one point above Medium. Each shadow copy gets the same
            // size as its visible control so the two layers stay aligned. Changing one without the
            // other makes the shadow drift.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                NumberOfPeopleLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, NumberOfPeopleLabel) + 1;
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

                // The registration stack and its shadow need the same spacing so the rows of both
                // layers line up.
                AttractionRegistrationStack.Spacing = 12;
                AttractionRegistrationStackShadow.Spacing = 12;
            }
        }

        /// <summary>
        /// filters and filterList are parallel lists: filterList[i] says whether filters[i] is
        /// selected. The indexes must match, and a filterList longer than filters makes the loop in
        /// GetAttractions go out of range.
        /// </summary>
        private ObservableCollection<FilterSumary> filters = new ObservableCollection<FilterSumary>();
        private  List<bool> filterList = new List<bool>();
        /// <summary>
        /// Hides the current content, shows the loading overlay and reloads the list. A non-empty
        /// search box takes precedence over the filters. With no search text and no selected
        /// filter, it shows the empty message without calling the backend.
        /// </summary>
        public async Task GetAttractions()
        {
            NoAttractions.IsVisible = false;
            AttractionView.IsVisible = false;
            LoadingLayout.IsVisible = true;
            // The fade is not awaited, so the data request starts while the overlay is still
            // fading in.
            LoadingLayout.FadeTo(.5, 200);
            
            SpinningWheel.IsRunning = true;

            // Only null or empty text counts as "no search"; text made only of spaces is still
            // searched.
            if (searchBox.Text != null && searchBox.Text != "")
            {

                var result = await searchData("Attraction", searchBox.Text);

                if (result.Count > 0)
                {
                    UpdateMenu(result);
                    NoAttractions.IsVisible = false;
                }
                else
                {

                    await LoadingLayout.FadeTo(0, 200);
                    LoadingLayout.IsVisible = false;
                    SpinningWheel.IsRunning = false;

                    NoAttractions.Text = "Could not find any Attractions";
                    NoAttractions.IsVisible = true;
                }
            }
            else
            {
                // Collects the ids of the selected filters by walking filterList and reading the
                // filter at the same index.
                List<int> applyFilters = new List<int>();
                for (int index = 0; index < filterList.Count; index++)
                {
                    if (filterList[index])
                    {
                        applyFilters.Add(filters[index].id);
                    }
                }

                if(applyFilters.Count > 0)
                {
                    var result = await getFilteredData("Attraction", applyFilters);

                    // Clears the grid after the request returns, so the old rows stay visible
                    // while it is still running.
                    attractionItems.RowDefinitions.Clear();
                    attractionItems.Children.Clear();

                    if (result.Count > 0)
                    {
                        UpdateMenu(result);
                        
                    }
                    else
                    {
                        await LoadingLayout.FadeTo(0, 200);
                        LoadingLayout.IsVisible = false;
                        SpinningWheel.IsRunning = false;

                        NoAttractions.Text = "Could not find any Attractions";
                        NoAttractions.IsVisible = true;
                    }
                }
                else
                {
                    await LoadingLayout.FadeTo(0, 200);
                    LoadingLayout.IsVisible = false;
                    SpinningWheel.IsRunning = false;

                    NoAttractions.Text = "Could not find any Attractions";
                    NoAttractions.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Searches attractions on the backend for the user stored in
        /// App.Current.Properties["UserID"], which must already be set or the indexer throws. Each
        /// row gets its image, is saved to the local database, and is returned with the image
        /// attached.
        /// </summary>
        public async Task<ObservableCollection<Attraction>> searchData(string table, string searchTerm)
        {

            ObservableCollection<Attraction> finalResult = new ObservableCollection<Attraction>();
            ObservableCollection<AttractionWithoutImage> result = await backendManager.searchAttractions("Attraction", App.Current.Properties["UserID"].ToString(), searchTerm);

            for (int index = 0; index < result.Count; index++)
            {
                // Images are cached by AttractionID in their own table, so a cached image saves a
                // full attraction fetch from the backend.
                var savedImage = await App.Database.GetAttractionImage(result[index].AttractionID);

                byte[] gotImage;
                if (savedImage.Count>0)
                {
                    gotImage = savedImage[0].image;
                }
                else
                {

                    // On a cache miss, the full attraction is fetched and its first element
                    // supplies the image. An empty response makes [0] throw, and the image is then
                    // stored so later calls read it from the cache.
                    var thisAttraction = await backendManager.getAttraction("Attraction", App.Current.Properties["UserID"].ToString(), result[index].AttractionID.ToString());
                    await App.Database.SaveAttractionImageAsync(new AttractionImages
                    {
                        attractionID = result[index].AttractionID,
                        image = thisAttraction[0].Image
                    });

                    gotImage = thisAttraction[0].Image;
                }

                //Attractions
                await App.Database.SaveAttractionAsync(new Attraction
                {
                    AttractionID = result[index].AttractionID,

                    Name = result[index].Name,
                    NormalPrice = result[index].NormalPrice,
                    GroupPrice = result[index].GroupPrice,
                    CanBuyAtBooth = result[index].CanBuyAtBooth,
                    Address = result[index].Address,
                    AttractionTypeID = result[index].AttractionTypeID,
                    City = result[index].City,
                    Description = result[index].Description,
                    Latitude = result[index].Latitude,
                    Longitude = result[index].Longitude,
                    MinimumNumber = result[index].MinimumNumber,
                    Website = result[index].Website

                });

                // The returned object has the same fields as the saved row plus the image, so
                // UpdateMenu can draw it without another lookup.
                finalResult.Add(new Attraction
                {
                    AttractionID = result[index].AttractionID,
                    Name = result[index].Name,
                    NormalPrice = result[index].NormalPrice,
                    GroupPrice = result[index].GroupPrice,
                    CanBuyAtBooth = result[index].CanBuyAtBooth,
                    Address = result[index].Address,
                    AttractionTypeID = result[index].AttractionTypeID,
                    City = result[index].City,
                    Description = result[index].Description,
                    Latitude = result[index].Latitude,
                    Longitude = result[index].Longitude,
                    MinimumNumber = result[index].MinimumNumber,
                    Website = result[index].Website,
                    Image = gotImage
                } );
            }


            return finalResult;
        }

        /// <summary>
        /// Same steps as searchData, but the rows come from getFilteredAttractions with the
        /// selected filter ids. The filters parameter hides the field of the same name inside this
        /// method.
        /// </summary>
        public async Task<ObservableCollection<Attraction>> getFilteredData(string table, List<int> filters)
        {
            ObservableCollection<Attraction> finalResult = new ObservableCollection<Attraction>();
            ObservableCollection<AttractionWithoutImage> result = await backendManager.getFilteredAttractions("Attraction", App.Current.Properties["UserID"].ToString(), filters);

            for (int index = 0; index < result.Count; index++)
            {
                // The same image cache rule applies: use the cached image for this AttractionID,
                // or fetch the full attraction and store its image first.
                var savedImage = await App.Database.GetAttractionImage(result[index].AttractionID);

                byte[] gotImage;
                if (savedImage.Count > 0)
                {
                    gotImage = savedImage[0].image;
                }
                else
                {

                    var thisAttraction = await backendManager.getAttraction("Attraction", App.Current.Properties["UserID"].ToString(), result[index].AttractionID.ToString());
                    await App.Database.SaveAttractionImageAsync(new AttractionImages
                    {
                        attractionID = result[index].AttractionID,
                        image = thisAttraction[0].Image
                    });

                    gotImage = thisAttraction[0].Image;
                }

                //Attractions
                await App.Database.SaveAttractionAsync(new Attraction
                {
                    AttractionID = result[index].AttractionID,

                    Name = result[index].Name,
                    NormalPrice = result[index].NormalPrice,
                    GroupPrice = result[index].GroupPrice,
                    CanBuyAtBooth = result[index].CanBuyAtBooth,
                    Address = result[index].Address,
                    AttractionTypeID = result[index].AttractionTypeID,
                    City = result[index].City,
                    Description = result[index].Description,
                    Latitude = result[index].Latitude,
                    Longitude = result[index].Longitude,
                    MinimumNumber = result[index].MinimumNumber,
                    Website = result[index].Website

                });

                finalResult.Add(new Attraction
                {
                    AttractionID = result[index].AttractionID,
                    Name = result[index].Name,
                    NormalPrice = result[index].NormalPrice,
                    GroupPrice = result[index].GroupPrice,
                    CanBuyAtBooth = result[index].CanBuyAtBooth,
                    Address = result[index].Address,
                    AttractionTypeID = result[index].AttractionTypeID,
                    City = result[index].City,
                    Description = result[index].Description,
                    Latitude = result[index].Latitude,
                    Longitude = result[index].Longitude,
                    MinimumNumber = result[index].MinimumNumber,
                    Website = result[index].Website,
                    Image = gotImage
                });
            }


            return finalResult;
        }
    }
}
