/*
 * Shows the user's saved attraction searches in a list and lets them view, edit or remove one
 * through overlay panels stacked over the list. Picking a row opens an info panel over a gray
 * backdrop, filled from the matching entry in activeSearches. From there, Update opens a
 * registration panel, Confirm sends the edited count and dates to BackendManager, and Remove
 * deletes the search. Each path then fades the overlays out and clears the list selection. The
 * page-level flag onUpdate and the ad banner's visibility are shared by all these handlers.
 */
namespace GroupDiscount {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using FFImageLoading.Forms;
    using GroupDiscount.Custom_Renderers;
    using GroupDiscount.DataManagers;
    using Microsoft.AppCenter.Analytics;
    using Microsoft.AppCenter.Crashes;
    using Newtonsoft.Json.Linq;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    
    
    public partial class ActiveSearches : Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Row items bound to the list; an item's position here is used as the index into
        /// activeSearches, so the two collections must hold matching entries in the same order.
        /// </summary>
        private ObservableCollection<activeSearchSummary> summary = new ObservableCollection<activeSearchSummary>();
        
        /// <summary>
        /// Full search records that back each summary row; the info panel, Update, Remove and
        /// Confirm read their attraction, dates and people count from here.
        /// </summary>
        private ObservableCollection<UserAttractionInterest> activeSearches = new ObservableCollection<UserAttractionInterest>();
        
        private BackendManager backendManager = BackendManager.DefaultManager;
        /// <summary>
        /// True while the registration panel is open; set by Update and cleared by every path that
        /// closes the overlays.
        /// </summary>
        private bool onUpdate;
        /// <summary>
        /// Position in activeSearches that the Update, Remove and Confirm handlers act on.
        /// </summary>
        private int index;
        private Xamarin.Forms.Maps.Pin pin;
        private Xamarin.Forms.Maps.Map AddressMap;
        
        public ActiveSearches() {
            this.InitializeComponent();
            // Each list card is built by SearchCardTemplate, which is given this page as its root.
            this.activeSearchesView.ItemTemplate = new Xamarin.Forms.DataTemplate(new SearchCardTemplate { root = this }.LoadDataTemplate);
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
            this.NumberOfPeople.SelectedIndexChanged += NumberOfPeople_SelectedIndexChanged;
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, true);
            this.Title = "Groups";
            this.BackgroundColor = Xamarin.Forms.Color.FromRgb(255, 196, 9);
            this.GrayLayout.BackgroundColor = Xamarin.Forms.Color.Gray;
            Xamarin.Forms.TapGestureRecognizer TapAttractionGest = new Xamarin.Forms.TapGestureRecognizer();
            // Tapping the gray backdrop dismisses every overlay. It awaits only the backdrop fade,
            // so the panels fade together and are hidden once that 200 ms fade ends.
            TapAttractionGest.Tapped += async (s, e) => {
                if (this.AttractionInfo.IsVisible) {
                    AttractionRegistration.FadeTo(0, 200);
                    AttractionInfo.FadeTo(0, 200);
                    AttractionInfoShadow.FadeTo(0, 200);
                    AttractionRegistrationShadow.FadeTo(0, 200);
                    await GrayLayout.FadeTo(0, 200);
                    // Undoes any upward shift applied by Update so the info panel opens in its
                    // normal place next time.
                    AttractionInfo.TranslateTo(0, 0, 0);
                    AttractionInfoShadow.TranslateTo(0, 0, 200);
                    Update.IsEnabled = true;
                    Remove.IsEnabled = true;
                    // Clearing the selection raises ItemSelected again, but that handler ignores a
                    // null item; it also lets the same row be picked again.
                    activeSearchesView.SelectedItem = null;
                    onUpdate = false;
                    this.GrayLayout.IsVisible = false;
                    this.AttractionRegistration.IsVisible = false;
                    this.AttractionInfo.IsVisible = false;
                    this.AttractionInfoShadow.IsVisible = false;
                    AttractionBanner.StopAd();
                    this.AttractionRegistrationShadow.IsVisible = false;
                }
            };
            // Raising the children in this order puts each shadow directly beneath its panel, with
            // the registration panel above the info panel.
            this.ActiveSearchesRoot.RaiseChild(AttractionInfoShadow);
            this.ActiveSearchesRoot.RaiseChild(AttractionInfo);
            this.ActiveSearchesRoot.RaiseChild(AttractionRegistrationShadow);
            this.ActiveSearchesRoot.RaiseChild(AttractionRegistration);
            this.GrayLayout.GestureRecognizers.Add(TapAttractionGest);
            Xamarin.Forms.TapGestureRecognizer RemoveDialogGest = new Xamarin.Forms.TapGestureRecognizer();
            RemoveDialogGest.Tapped += RemoveDialog_Tapped;
            this.AttractionInfo.GestureRecognizers.Add(RemoveDialogGest);
            this.ActiveSearchesRoot.BackgroundColor = Xamarin.Forms.Color.FromRgb(255, 196, 9);
            Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(this.activeSearchesView, Xamarin.Forms.AbsoluteLayoutFlags.All);
            Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(this.activeSearchesView, new Xamarin.Forms.Rectangle(0, 0, 1, 1));
            // Opening a row looks up its full record via summary.IndexOf(SelectedItem) and fills
            // the info panel from that record's attraction.
            this.activeSearchesView.ItemSelected += (async (object sender, Xamarin.Forms.SelectedItemChangedEventArgs e) => {
                if ((this.activeSearchesView.SelectedItem != null)) {
                    this.AttractionInfo.IsVisible = true;
                    this.AttractionInfoShadow.IsVisible = true;
                    this.GrayLayout.IsVisible = true;
                    // The attraction id is kept in StyleId so Confirm can send it to
                    // updateUserInterest.
                    this.AttractionImage.StyleId = this.activeSearches[this.summary.IndexOf(this.activeSearchesView.SelectedItem)].Attraction.AttractionID.ToString();
                    this.AttractionImage.Source = Xamarin.Forms.ImageSource.FromStream(() => new MemoryStream(activeSearches[this.summary.IndexOf(this.activeSearchesView.SelectedItem)].Attraction.Image));
                    this.AttractionName.Text = this.activeSearches[this.summary.IndexOf(this.activeSearchesView.SelectedItem)].Attraction.Name;
                    // Replacing ',' with '.' keeps the prices shown with a decimal point when the
                    // device culture formats numbers with a comma.
                    this.Prices.Text = (("Single: £" + this.activeSearches[this.summary.IndexOf(this.activeSearchesView.SelectedItem)].Attraction.NormalPrice.ToString().Replace(',', '.')) + ("   |   Group: £" + this.activeSearches[this.summary.IndexOf(this.activeSearchesView.SelectedItem)].Attraction.GroupPrice.ToString().Replace(',', '.')));
                    Xamarin.Forms.Maps.Position newPosition = new Xamarin.Forms.Maps.Position(activeSearches[this.summary.IndexOf(this.activeSearchesView.SelectedItem)].Attraction.Latitude, activeSearches[this.summary.IndexOf(this.activeSearchesView.SelectedItem)].Attraction.Longitude);
                    Xamarin.Forms.Maps.MapSpan newSpan = null;
                    // A zero latitude or longitude is treated as having no location. In that case
                    // no span is built, and the map keeps whatever pin and region it showed last.
                    if (((newPosition.Latitude != 0) 
                                && (newPosition.Longitude != 0))) {
                        // For a located attraction the map centers on it with a 2 km radius and
                        // shows a single pin, since the old pins are cleared first.
                        newSpan = Xamarin.Forms.Maps.MapSpan.FromCenterAndRadius(newPosition, Xamarin.Forms.Maps.Distance.FromKilometers(2));
                    }
                    if ((newSpan != null)) {
                        AddressMap.Pins.Clear();
                        this.pin = new Xamarin.Forms.Maps.Pin() {
                            Type = Xamarin.Forms.Maps.PinType.Place,
                            Position = newPosition,
                            Label = this.activeSearches[this.summary.IndexOf(this.activeSearchesView.SelectedItem)].Attraction.Name,
                            Address = this.activeSearches[this.summary.IndexOf(this.activeSearchesView.SelectedItem)].Attraction.Address
                        };
                        AddressMap.MoveToRegion(newSpan);
                        AddressMap.Pins.Add(this.pin);
                    }
                    this.Description.Text = this.activeSearches[this.summary.IndexOf(this.activeSearchesView.SelectedItem)].Attraction.Description;
                    this.DescriptionShadow.Text = this.activeSearches[this.summary.IndexOf(this.activeSearchesView.SelectedItem)].Attraction.Description;
                    this.MinimumNumber.Text = ("Minimum persons required for group price: " + this.activeSearches[this.summary.IndexOf(this.activeSearchesView.SelectedItem)].Attraction.MinimumNumber.ToString());
                    // The shadow fades to half opacity and the backdrop to 0.7, while the panel
                    // itself becomes fully opaque.
                    this.AttractionInfoShadow.FadeTo(0.5, 200);
                    await this.AttractionInfo.FadeTo(1, 200);
                    this.GrayLayout.FadeTo(0.7, 200);
                }
            });
            this.AttractionName.FontAttributes = Xamarin.Forms.FontAttributes.Bold;
            // The map is created in code and stretched over MapLayout with proportional bounds,
            // centered at full width and height.
            AddressMap = new Xamarin.Forms.Maps.Map();
            MapLayout.Children.Add(AddressMap);
            Xamarin.Forms.AbsoluteLayout.SetLayoutFlags(AddressMap, Xamarin.Forms.AbsoluteLayoutFlags.All);
            Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(AddressMap, new Xamarin.Forms.Rectangle(0.5, 0.5, 1, 1));
            this.Update.Clicked += (object sender, EventArgs e) => {
                // The bottom edge of the info panel's frame. If it reaches below the top of the
                // registration panel, the info panel and its shadow slide up by the overlap plus a
                // 15-unit gap. For example, Y 100 plus height 400 gives 500; with the registration
                // panel at Y 420, both slide up by 80 + 15 = 95.
                double totalExSize = (AttractionInfo.Y + AttractionInfoFrame.Height);
                int shifts = 1;
                if ((totalExSize > AttractionRegistration.Y)) {
                    AttractionInfo.TranslateTo(0, -(((totalExSize - AttractionRegistration.Y) + (15 * shifts))), 200);
                    AttractionInfoShadow.TranslateTo(0, -(((totalExSize - AttractionRegistration.Y) + (15 * shifts))), 200);
                }
                AttractionRegistration.IsVisible = true;
                AttractionRegistrationShadow.IsVisible = true;
                AttractionRegistration.FadeTo(1, 200);
                AttractionRegistrationShadow.FadeTo(0.5, 200);
                // Update and Remove stay disabled while the registration panel is open; every
                // close path re-enables them.
                Update.IsEnabled = false;
                Remove.IsEnabled = false;
                this.onUpdate = true;
                List<int> AvailableNumbers = new List<int>();
                // Offers counts from 0 through MinimumNumber inclusive, so a minimum of 4 gives 0,
                // 1, 2, 3, 4. The picker then preselects the stored count and dates.
                for (int i = 0; (i < (this.activeSearches[this.index].Attraction.MinimumNumber + 1)); i = (i + 1)) {
                    AvailableNumbers.Add(i);
                }
                this.NumberOfPeople.ItemsSource = AvailableNumbers;
                this.NumberOfPeople.SelectedItem = this.activeSearches[this.index].OurNumberOfPeople;
                this.StartDate.Date = this.activeSearches[this.index].StartDate;
                this.EndDate.Date = this.activeSearches[this.index].EndDate;
            };
            // Removal waits for the backend call before refreshing the list and fading out. The
            // search is identified by attraction id plus its stored start and end dates.
            this.Remove.Clicked += async (object sender, EventArgs e) => {
                await this.backendManager.removeUserInterest(this.activeSearches[this.index].Attraction.AttractionID.ToString(), this.activeSearches[this.index].StartDate, this.activeSearches[this.index].EndDate);
                this.updateList();
                this.AttractionInfo.FadeTo(0, 200);
                this.AttractionInfoShadow.FadeTo(0, 200);
                await this.GrayLayout.FadeTo(0, 200);
                this.AttractionInfo.IsVisible = false;
                this.AttractionInfoShadow.IsVisible = false;
                this.AttractionBanner.StopAd();
                this.GrayLayout.IsVisible = false;
                this.activeSearchesView.SelectedItem = null;
            };
            // Starts the registration panel transparent so its first FadeTo(1) animates in from
            // nothing.
            this.AttractionRegistration.Opacity = 0;
            this.StartDate.MinimumDate = DateTime.Today;
            this.StartDate.DateSelected += ((object sender, Xamarin.Forms.DateChangedEventArgs e) => {
                // After a start date is chosen, the end date must fall between the next day and 14
                // days after the start.
                // A start moved back lowers the minimum first, so it never lies above the new maximum.
                if (e.NewDate < e.OldDate)
                    this.EndDate.MinimumDate = e.NewDate.AddDays(1);
                // For example, choosing the 1st as the start allows end dates from the 2nd through
                // the 15th.
                this.EndDate.MaximumDate = e.NewDate.AddDays(14);
                this.EndDate.MinimumDate = e.NewDate.AddDays(1);
            });
            this.ConfirmButton.Clicked += (async (object sender, EventArgs e) => {
                // Sends the attraction id from StyleId and the record's old dates, which identify
                // the existing search, along with the new people count as a string and the newly
                // picked dates.
                await this.backendManager.updateUserInterest(AttractionImage.StyleId, this.activeSearches[this.index].StartDate, this.activeSearches[this.index].EndDate, NumberOfPeople.SelectedItem.ToString(), this.StartDate.Date, this.EndDate.Date);
                this.AttractionRegistration.FadeTo(0, 200);
                this.AttractionInfo.FadeTo(0, 200);
                this.AttractionInfoShadow.FadeTo(0, 200);
                this.AttractionRegistrationShadow.FadeTo(0, 200);
                await this.GrayLayout.FadeTo(0, 200);
                this.GrayLayout.IsVisible = false;
                this.AttractionRegistration.IsVisible = false;
                this.AttractionRegistrationShadow.IsVisible = false;
                this.AttractionBanner.StopAd();
                // The zero-duration translations snap both panels back at once, since they are
                // already hidden.
                AttractionInfo.TranslateTo(0, 0, 0);
                AttractionInfoShadow.TranslateTo(0, 0, 0);
                this.AttractionInfo.IsVisible = false;
                this.AttractionInfoShadow.IsVisible = false;
                this.AttractionBanner.StopAd();
                this.Update.IsEnabled = true;
                this.Remove.IsEnabled = true;
                this.onUpdate = false;
                // The list is refreshed before the selection is cleared, so the rows reflect the
                // confirmed change.
                this.updateList();
                this.activeSearchesView.SelectedItem = null;
            });
            // Ad status arrives as a string message. "loaded" shows the banner and dummyButton,
            // and any other value hides them.
            Xamarin.Forms.MessagingCenter.Subscribe<object, string>(this, "AdEvent", ((sender, result) => {
                if ((result == "loaded")) {
                    // UI changes are marshalled to the main thread because the message may be sent
                    // from elsewhere. ForceLayout makes both panels re-measure for the banner's
                    // changed size.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                        this.AttractionBanner.IsVisible = true;
                        this.dummyButton.IsVisible = true;
                        this.AttractionInfo.ForceLayout();
                        this.AttractionInfoShadow.ForceLayout();
                    });
                }
                else {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => {
                        this.dummyButton.IsVisible = false;
                        this.AttractionBanner.IsVisible = false;
                        this.AttractionInfo.ForceLayout();
                        this.AttractionInfoShadow.ForceLayout();
                    });
                }
            }));
            // On iOS the registration controls and their shadow copies get a font one point above
            // Medium, and both stacks get 12-unit spacing. Each shadow copy takes its size from
            // the matching visible control.
            if ((Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS)) {
                this.NumberOfPeopleLabel.FontSize = (Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Medium, this.NumberOfPeopleLabel) + 1);
                this.NumberOfPeople.FontSize = (Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Medium, this.NumberOfPeople) + 1);
                this.StartDatePicker.FontSize = (Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Medium, this.StartDatePicker) + 1);
                this.StartDate.FontSize = (Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Medium, this.StartDate) + 1);
                this.EndDatePicker.FontSize = (Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Medium, this.EndDatePicker) + 1);
                this.EndDate.FontSize = (Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Medium, this.EndDate) + 1);
                this.NumberOfPeopleLabelShadow.FontSize = (Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Medium, this.NumberOfPeopleLabel) + 1);
                this.NumberOfPeopleShadow.FontSize = (Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Medium, this.NumberOfPeople) + 1);
                this.StartDatePickerShadow.FontSize = (Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Medium, this.StartDatePicker) + 1);
                this.StartDateShadow.FontSize = (Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Medium, this.StartDate) + 1);
                this.EndDatePickerShadow.FontSize = (Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Medium, this.EndDatePicker) + 1);
                this.EndDateShadow.FontSize = (Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Medium, this.EndDate) + 1);
                this.AttractionRegistrationStack.Spacing = 12;
                this.AttractionRegistrationStackShadow.Spacing = 12;
            }
        }
        
        /// <summary>
        /// Confirm is enabled only when a non-zero count is chosen. A null selection, which can
        /// occur while ItemsSource is replaced, leaves the button as it was.
        /// </summary>
        private void NumberOfPeople_SelectedIndexChanged(object sender, EventArgs e) {
            if ((this.NumberOfPeople.SelectedItem != null)) {
                if ((this.NumberOfPeople.SelectedItem.ToString() != "0")) {
                    this.ConfirmButton.IsEnabled = true;
                }
                else {
                    this.ConfirmButton.IsEnabled = false;
                }
            }
        }
        
        /// <summary>
        /// Tapping the info panel itself closes the overlays the same way a tap on the gray
        /// backdrop does. It fades everything out, resets the shift and buttons, clears the
        /// selection and stops the ad.
        /// </summary>
        private async void RemoveDialog_Tapped(object sender, EventArgs e) {
            if (this.AttractionInfo.IsVisible) {
                this.AttractionRegistration.FadeTo(0, 200);
                this.AttractionInfo.FadeTo(0, 200);
                this.AttractionInfoShadow.FadeTo(0, 200);
                this.AttractionRegistrationShadow.FadeTo(0, 200);
                await this.GrayLayout.FadeTo(0, 200);
                this.AttractionInfo.TranslateTo(0, 0, 0);
                this.AttractionInfoShadow.TranslateTo(0, 0, 200);
                this.Update.IsEnabled = true;
                this.Remove.IsEnabled = true;
                this.activeSearchesView.SelectedItem = null;
                this.onUpdate = false;
                this.GrayLayout.IsVisible = false;
                this.AttractionRegistration.IsVisible = false;
                this.AttractionInfo.IsVisible = false;
                this.AttractionInfoShadow.IsVisible = false;
                this.AttractionBanner.StopAd();
                this.AttractionRegistrationShadow.IsVisible = false;
            }
        }
    }
}
