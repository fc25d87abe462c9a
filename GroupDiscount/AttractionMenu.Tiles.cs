/*
 * Builds the attraction menu: a scrolling grid of round, tappable tiles made from a collection of
 * attractions, and a detail panel that opens when a tile is tapped. UpdateMenu rebuilds the whole
 * grid and hides the loading overlay. Each tile's tap handler keeps the collection it was built
 * from, finds its attraction through the image's StyleId index, and fills the panel with map pin,
 * ads, prices and a people picker. RemoveAttractionInfoFromView and the back button close that
 * panel. The onRegistration flag, shared by the tap handler and the close method, blocks taps
 * while it is true; setFilters separately loads the filter list with every type checked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GroupDiscount.DataManagers;
using GroupDiscount.DataObjects;
using Xamarin.Forms.Maps;
using Plugin.Connectivity;

namespace GroupDiscount
{
    /// <summary>
    /// Allows users to browse all the attractions connected to the stay. 
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttractionMenu : ContentPage
    {
        /// <summary>
        /// While true, tile taps are ignored; closing the detail panel sets it back to false.
        /// </summary>
        private bool onRegistration;
        /// <summary>
        /// Shows one pin at a time, because each tap clears the pins before adding its own.
        /// </summary>
        private Xamarin.Forms.Maps.Map AddressMap;
        private bool ready;
        private bool hitOption;
        private Pin pin;
        /// <summary>
        /// Counter that UpdateMenu increments on entry and sets back to 0 before it rebuilds the
        /// grid.
        /// </summary>
        private int lastTag;

        /// <summary>
        /// The gray backdrop and registration views fade together without waiting, while the info
        /// shadow and the info panel fade one after the other. Only after both have finished are
        /// they hidden, the banner stopped and the register button disabled.
        /// </summary>
        public async void RemoveAttractionInfoFromView()
        {
            //reset everything that may have changed without having done the registration
            GrayLayout.FadeTo(0,200);
            AttractionRegistration.FadeTo(0, 200);
            AttractionRegistrationShadow.FadeTo(0, 200);
            await AttractionInfoShadow.FadeTo(0,100);
            await AttractionInfo.FadeTo(0,200);
            // A zero-length translation puts the panel and its shadow back at their origin at
            // once, so the next tap opens them unshifted.
            AttractionInfo.TranslateTo(0, 0, 0);
            AttractionInfoShadow.TranslateTo(0, 0,0);
            RegisterButton.IsEnabled = false;
            onRegistration = false;
            onRegistration = false;
            AttractionInfo.IsVisible = false;
            AttractionInfoShadow.IsVisible = false;
            AttractionBanner.StopAd();
            AttractionRegistration.IsVisible = false;
            AttractionRegistrationShadow.IsVisible = false;
            GrayLayout.IsVisible = false;
        }

        /// <summary>
        /// When the detail panel is open, the back press only closes it and returning true keeps
        /// the page. Otherwise the default back navigation runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (AttractionInfo.IsVisible)
            {
                RemoveAttractionInfoFromView();
                return true;
            }
            else
            {
                return base.OnBackButtonPressed();
            }
        }

        /// <summary>
        /// Both lists are cleared first, so calling this again replaces the entries instead of
        /// appending duplicates. filterList is a parallel list of flags, one true per attraction
        /// type at the same index as its entry in filters.
        /// </summary>
        public async Task setFilters() 
        {
            filterList.Clear();
            filters.Clear();
            ObservableCollection<AttractionType> types = await backendManager.getAttractionTypes("AttractionType");
            for (int i = 0; i < types.Count; i++)
            {
                filters.Add(new FilterSumary {attractionType = types[i].Attractiontype, id = types[i].AttractionTypeID, checkbox = ImageSource.FromResource("GroupDiscount.Resources.checked_checkbox.png")});
                filterList.Add(true);
            }
            // The same collection feeds the filter list and its shadow copy, so both show
            // identical rows.
            Filters.ItemsSource = filters;
            FiltersShadow.ItemsSource = filters;

        }

        /// <summary>
        /// The lambda opens a new MemoryStream over the same byte array each time the image source
        /// is read.
        /// </summary>
        public async Task SetAttractionImage(byte[] image, FFImageLoading.Forms.CachedImage itemImage) 
        {
            itemImage.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(image));
        }
        //updating the attractions menu after the API has handed back information about the attractions
        public async void UpdateMenu(ObservableCollection<Attraction> datatable)
        {
            lastTag = lastTag + 1;
            if (lastTag == lastTag)
            {
                lastTag = 0;
                // One typed text can start several searches (TextChanged, Completed, Unfocused): the
                // last to finish replaces the tiles of the others.
                attractionItems.RowDefinitions.Clear();
                // The grid is emptied of rows and tiles so that tiles from an earlier result set
                // do not remain.
                attractionItems.Children.Clear();
                var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                //configuration for what columns and rows will be used for the menu
                int column = 1, row = 1;
                bool started2ndColumn = false;
                // Row 0 is a fixed 50-unit top row, and tiles start at row 1.
                attractionItems.RowDefinitions.Add(new RowDefinition { Height = 50 });
                for (int i = 0; i < datatable.Count; i++)
                {
                    //A AbsoluteLayout for each item to add so that an image behind the image with a tapgesture as well as a decription
                    AbsoluteLayout attractionItem = new AbsoluteLayout();
                    attractionItem.HeightRequest = 220;
                    // One 220-unit row is added for every two items. For 5 items, i = 0, 2 and 4
                    // add three rows, so with row 0 the grid has rows 0 to 3, enough for the three
                    // tiles of column 1.
                    if (i % 2 == 0)
                    {
                        attractionItems.RowDefinitions.Add(new RowDefinition { Height = 220 });
                    }
                    //gesture to press and view information about each attraction
                    var tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += async (s, e) =>
                    {
                        if (onRegistration == false)
                        {
                            //centering the map on the attraction that has been clicked
                            AbsoluteLayout r = (AbsoluteLayout)s;
                            // These casts depend on the order of the Children.Add calls further
                            // down: shadow first, attraction image second.
                            FFImageLoading.Forms.CachedImage imageShadow = (FFImageLoading.Forms.CachedImage)r.Children[0];
                            FFImageLoading.Forms.CachedImage imageTapped = (FFImageLoading.Forms.CachedImage)r.Children[1];
                            // If the filter panel is open, the tap also fades it out and disables
                            // it, running in parallel with the press animation.
                            if (Filters.IsEnabled)
                            {
                                await Task.WhenAll(imageTapped.ScaleTo(0.85, 200, Easing.BounceIn),
                                                   imageShadow.ScaleTo(0.8, 200, Easing.BounceIn),
                                                   filterShadow.FadeTo(0, 100, Easing.Linear),
                                                   FilterLayout.FadeTo(0, 200, Easing.Linear));
                                Filters.IsEnabled = false;
                                filterShadow.IsVisible = false;
                                FilterLayout.IsVisible = false;
                            }
                            else
                            {
                                await Task.WhenAll(imageTapped.ScaleTo(0.85, 200, Easing.BounceIn), imageShadow.ScaleTo(0.8, 200, Easing.BounceIn));
                            }

                            imageTapped.ScaleTo(1, 200, Easing.BounceOut);
                            await imageShadow.ScaleTo(1, 200, Easing.BounceOut);
                            // StyleId holds the tile's index into datatable, not the attraction's
                            // ID, so id selects the same item the tile was built from.
                            int id = int.Parse(imageTapped.StyleId);

                            GrayLayout.IsVisible = true;
                            AttractionInfo.IsVisible = true;
                            AttractionInfoShadow.IsVisible = true;
                            // The attraction's name, address and city are passed as keywords to
                            // both the interstitial and the banner. RemoveAttractionInfoFromView
                            // stops the banner again.
                            DependencyService.Get<Dependency_Interfaces.Interstitials>().LoadInterstitialWithKeyword(0, new string[] { datatable[id].Name, datatable[id].Address, datatable[id].City });
                            AttractionBanner.StartAd(new string[] { datatable[id].Name, datatable[id].Address, datatable[id].City });
                            //get a list of the amounts that can be selected
                            var range = new List<int>();
                            // The picker offers 0 up to MinimumNumber inclusive. For MinimumNumber
                            // 3 that is 0, 1, 2, 3, with 0 preselected.
                            for (int j = 0; j < datatable[id].MinimumNumber + 1; j++)
                            {
                                range.Add(j);
                            }
                            NumberOfPeople.ItemsSource = range;
                            NumberOfPeople.SelectedIndex = 0;
                            //adding the attraction details to the menu
                            if (CrossConnectivity.Current.IsConnected)
                            {
                                RegisterButton.IsEnabled = true;
                            }
                            // The detail image keeps the attraction's real ID in its StyleId,
                            // unlike the tiles, which keep an index.
                            AttractionImage.StyleId = datatable[id].AttractionID.ToString();
                            AttractionImage.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(datatable[id].Image));
                            AttractionName.Text = datatable[id].Name;
                            //full address
                            var position = new Position(datatable[id].Latitude, datatable[id].Longitude); // Latitude, Longitude
                            MapSpan mapView = null;

                            // A 2 km radius around the attraction's coordinates sets the region
                            // the map moves to.
                            mapView = MapSpan.FromCenterAndRadius(
                                                position, Distance.FromKilometers(2));
                            if (mapView != null)
                            {
                                AddressMap.Pins.Clear();
                                pin = new Pin
                                {
                                    Type = PinType.Place,
                                    Position = position,
                                    Label = datatable[id].Name,
                                    Address = datatable[id].Address

                                };

                                AddressMap.MoveToRegion(mapView);
                                AddressMap.Pins.Add(pin);

                            }
                            MinimumNumber.Text = "Minimum persons required for group price: " + datatable[id].MinimumNumber;
                            // Commas are replaced with dots, so a price that formats as "12,5"
                            // under a comma-decimal culture shows as "£12.5".
                            Prices.Text = "Single: £" + datatable[id].NormalPrice.ToString().Replace(',', '.') + "  |   Group: £" + datatable[id].GroupPrice.ToString().Replace(',', '.');
                            Description.Text = datatable[id].Description;
                            DescriptionShadow.Text = datatable[id].Description;
                            // The backdrop fades to 0.7 before the panel fades in, and the
                            // shadow's fade to half opacity is not awaited.
                            await GrayLayout.FadeTo(0.7, 200);
                            await AttractionInfo.FadeTo(1, 200);
                            AttractionInfoShadow.FadeTo(0.5, 100);
                        }
                    };
                    attractionItem.GestureRecognizers.Add(tapGestureRecognizer);

                    //adding image and setting parameters for the attraction item grid
                    FFImageLoading.Forms.CachedImage itemImage = new FFImageLoading.Forms.CachedImage();
                    itemImage.Aspect = Aspect.AspectFit;
                    // Nothing in SetAttractionImage is awaited, so its source is set before this
                    // line returns.
                    await SetAttractionImage(datatable[i].Image, itemImage);
                    // The loop index is stored so that the tap handler can look the item up in
                    // datatable.
                    itemImage.StyleId = i.ToString();
                    FFImageLoading.Forms.CachedImage shadowImage = new FFImageLoading.Forms.CachedImage();
                    shadowImage.Source = ImageSource.FromResource("GroupDiscount.Resources.shadows.png");
                    shadowImage.Opacity = 0.5;
                    shadowImage.Transformations.Add(new FFImageLoading.Transformations.CircleTransformation
                    {
                        BorderSize = 0.0,
                        BorderHexColor = "#ffffff"
                    });

                    AbsoluteLayout.SetLayoutFlags(shadowImage, AbsoluteLayoutFlags.All);
                    // The shadow sits offset to the right of, and slightly lower than, the image,
                    // which is centered at (0.5, 0.3) with the same size.
                    AbsoluteLayout.SetLayoutBounds(shadowImage, new Rectangle(1, 0.35, 0.95, 0.70));
                    FFImageLoading.Forms.CachedImage selectedImage = new FFImageLoading.Forms.CachedImage();
                    selectedImage.Source = ImageSource.FromResource("GroupDiscount.Resources.selected_effect.png");
                    // The selection overlay shares the image's bounds but starts fully
                    // transparent.
                    selectedImage.Opacity = 0;
                    AbsoluteLayout.SetLayoutFlags(selectedImage, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(selectedImage, new Rectangle(0.5, 0.3, 0.95, 0.70));
                    selectedImage.Transformations.Add(new FFImageLoading.Transformations.CircleTransformation
                    {
                        BorderSize = 5.0,
                        BorderHexColor = "#ffffff"

                    });
                    AbsoluteLayout.SetLayoutFlags(itemImage, AbsoluteLayoutFlags.All);
                    AbsoluteLayout.SetLayoutBounds(itemImage, new Rectangle(0.5, 0.3, 0.95, 0.70));
                    //adding border and making it rounded
                    itemImage.Transformations.Add(new FFImageLoading.Transformations.CircleTransformation
                    {
                        BorderSize = 5.0,
                        BorderHexColor = "#ffffff"
                    });
                    // Adding order gives the layers from back to front and fixes the Children
                    // indexes the tap handler reads.
                    attractionItem.Children.Add(shadowImage);
                    attractionItem.Children.Add(itemImage);
                    attractionItem.Children.Add(selectedImage);
                    //Label for the title of the attraction
                    Label name = new Label();
                    // Android addresses an embedded font as file#family name, while other
                    // platforms here use the bare name.
                    if (Device.RuntimePlatform == "Android")
                    {
                        name.FontFamily = "cooperblack.ttf#Cooper Black";
                    }
                    else
                    {
                        name.FontFamily = "cooperblack";
                    }
                    AbsoluteLayout.SetLayoutBounds(name, new Rectangle(0.5, 1, 1, 0.2));
                    AbsoluteLayout.SetLayoutFlags(name, AbsoluteLayoutFlags.All);
                    name.Text = datatable[i].Name;
                    name.TextColor = Color.FromHex("#2f5597");
                    name.FontSize = Device.GetNamedSize(NamedSize.Medium, name);
                    name.HorizontalTextAlignment = TextAlignment.Center;
                    name.HorizontalOptions = LayoutOptions.CenterAndExpand;
                    name.VerticalTextAlignment = TextAlignment.Center;
                    name.VerticalOptions = LayoutOptions.CenterAndExpand;
                    name.LineBreakMode = LineBreakMode.WordWrap;
                    attractionItem.Children.Add(name);
                    name.FontAttributes = FontAttributes.Bold;
                    //Adding attraction item to the grid: the first half down column 1, the rest down column 3.
                    attractionItems.Children.Add(attractionItem, column, row);
                    // The integer split point is (Count - 1) / 2. For 5 items it is 2: i = 0 and 1
                    // advance row down the first column, and i = 2 still gets placed at its row 3
                    // before the switch.
                    if (i < (datatable.Count - 1) / 2)
                    {
                        column = 1;
                        row++;
                    }
                    // From the split point on, column becomes 3 and row restarts at 1 only once,
                    // through started2ndColumn. With 5 items, i = 3 and i = 4 land at rows 1
                    // and 2.
                    if (i >= (datatable.Count - 1) / 2)
                    {
                        column = 3;
                        if (started2ndColumn == false)
                        {
                            row = 1;
                            started2ndColumn = true;
                        }
                        else
                        {
                            row++;
                        }
                    }
                }
                // The loading overlay stays up at least one more second after all the tiles are
                // built, then fades out.
                await Task.Delay(1000);
                await LoadingLayout.FadeTo(0, 200);
                LoadingLayout.IsVisible = false;
                SpinningWheel.IsRunning = false;
                AttractionView.IsVisible = true;
                // The finished grid becomes the scroll view's content only after it has been fully
                // built.
                AttractionView.Content = attractionItems;
                AttractionView.HorizontalOptions = LayoutOptions.Center;
            }
            else
            {
                // The overlay is hidden first and then faded to half opacity, so it stays
                // invisible while the spinner stops.
                LoadingLayout.IsVisible = false;
                LoadingLayout.FadeTo(0.5, 200);
                SpinningWheel.IsRunning = false;
            }
        }
    }
}
