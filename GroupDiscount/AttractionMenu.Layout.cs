/*
 * Builds the page's view tree in code under one AbsoluteLayout. Most panels get a dark,
 * see-through shadow copy added just before them, so the shadow draws underneath. Several panels
 * start hidden or fully transparent.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using GroupDiscount.Custom_Renderers;
using Xamarin.Forms;

namespace GroupDiscount
{
    public partial class AttractionMenu : ContentPage
    {
        private static string PlatformFont(string iOSFont, string androidFont)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOSFont;
                case Device.Android:
                    return androidFont;
                // Other platforms get null, which leaves the control's default font.
                default:
                    return null;
            }
        }

        /// <summary>
        /// With AbsoluteLayoutFlags.All, every bound is a fraction of the parent. So (0.5, 1, 1, 1)
        /// fills it entirely.
        /// </summary>
        private static void Place(View view, double x, double y, double width, double height)
        {
            AbsoluteLayout.SetLayoutFlags(view, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(view, new Rectangle(x, y, width, height));
        }

        private void InitializeComponent()
        {
            string cooperBlack = PlatformFont("cooperblack", "cooperblack.ttf#Cooper Black");
            string calibri = PlatformFont("Calibri", "Calibri.ttf#Calibri");
            Color titleColor = Color.FromHex("#2F5597");

            AttractionMenuRoot = new AbsoluteLayout();

            // Attraction list
            attractionItems = new Grid
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 5 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 5 },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = 5 }
                }
            };
            AttractionView = new ScrollView { IsVisible = false };
            Place(AttractionView, 0.5, 1, 1, 1);
            AttractionView.Content = attractionItems;
            AttractionMenuRoot.Children.Add(AttractionView);

            NoAttractions = new Label
            {
                IsVisible = false,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = titleColor,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = cooperBlack
            };
            Place(NoAttractions, 0.5, 0.5, 1, 1);
            AttractionMenuRoot.Children.Add(NoAttractions);

            // Loading overlay
            LoadingLayout = new AbsoluteLayout
            {
                BackgroundColor = Color.Gray,
                Opacity = 0,
                IsVisible = false
            };
            Place(LoadingLayout, 0.5, 1, 1, 1);
            SpinningWheel = new ActivityIndicator
            {
                Color = Color.Orange,
                IsRunning = false
            };
            Place(SpinningWheel, 0.5, 0.5, 0.25, 0.25);
            LoadingLayout.Children.Add(SpinningWheel);
            AttractionMenuRoot.Children.Add(LoadingLayout);

            // Search bar and filters, shadow copy
            var searchBarShadow = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0),
                Spacing = 5
            };
            Place(searchBarShadow, 0.5, 0, 1, 1);

            var searchRowShadow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(5, 5, 0, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0),
                Spacing = 10,
                BackgroundColor = Color.Transparent
            };

            var searchBoxShadow = new CustomEntry
            {
                Opacity = 0,
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                Placeholder = "Search",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontFamily = calibri
            };
            searchBoxShadow.Unfocused += searchBox_Unfocused;
            searchBoxShadow.Completed += Entry_Completed;

            var searchStackShadow = new StackLayout
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            searchStackShadow.Children.Add(searchBoxShadow);

            var searchFrameShadow = new Frame
            {
                HasShadow = false,
                CornerRadius = 20,
                Padding = new Thickness(15, 1, 15, 1),
                Opacity = 0.5,
                BackgroundColor = Color.Black,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 40,
                Margin = new Thickness(0, 2, 2, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = searchStackShadow
            };
            searchRowShadow.Children.Add(searchFrameShadow);

            filterFrameShadow = new Frame
            {
                HasShadow = false,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 4, 2, 0),
                BackgroundColor = Color.Black,
                Opacity = 0.5,
                HorizontalOptions = LayoutOptions.End,
                CornerRadius = 20,
                WidthRequest = 60,
                Content = new Image
                {
                    Opacity = 0,
                    Source = "filterIcon.png",
                    Aspect = Aspect.AspectFit
                }
            };
            searchRowShadow.Children.Add(filterFrameShadow);
            searchBarShadow.Children.Add(searchRowShadow);

            filterShadow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 150,
                Margin = new Thickness(0, 1, 7, 0),
                Opacity = 0,
                IsVisible = false
            };

            var filtersFrameShadow = new Frame
            {
                HasShadow = false,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(1),
                VerticalOptions = LayoutOptions.Start,
                CornerRadius = 10,
                BackgroundColor = Color.Black
            };
            var filtersStackShadow = new StackLayout();

            FiltersShadow = new ListView
            {
                Opacity = 0,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = 50,
                BackgroundColor = Color.Transparent
            };
            FiltersShadow.ItemTapped += Filters_ItemTapped;
            FiltersShadow.IsEnabled = false;
            var filtersShadowLoader = new FiltersShadowTemplate { root = this };
            var filtersShadowTemplate = new DataTemplate(filtersShadowLoader.LoadDataTemplate);
            filtersShadowLoader.parentValues = new object[]
            {
                filtersShadowTemplate, FiltersShadow, filtersStackShadow, filtersFrameShadow,
                filterShadow, searchBarShadow, AttractionMenuRoot, this
            };
            FiltersShadow.ItemTemplate = filtersShadowTemplate;
            filtersStackShadow.Children.Add(FiltersShadow);

            filtersStackShadow.Children.Add(new Button
            {
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                Margin = new Thickness(5),
                HeightRequest = 35,
                Text = "Apply",
                Opacity = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            });
            filtersFrameShadow.Content = filtersStackShadow;
            filterShadow.Children.Add(filtersFrameShadow);
            searchBarShadow.Children.Add(filterShadow);
            AttractionMenuRoot.Children.Add(searchBarShadow);

            // Search bar and filters
            var searchBar = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0),
                Spacing = 5
            };
            Place(searchBar, 0.5, 0, 1, 1);

            var searchRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(5, 5, 5, 5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0),
                Spacing = 10,
                BackgroundColor = Color.Transparent
            };
            Place(searchRow, 0.5, 0, 1, 1);

            searchBox = new CustomEntry();
            searchBox.Focused += CustomEntry_Focused;
            searchBox.BackgroundColor = Color.White;
            searchBox.TextColor = Color.Black;
            searchBox.Placeholder = "Search";
            searchBox.VerticalOptions = LayoutOptions.FillAndExpand;
            searchBox.HorizontalOptions = LayoutOptions.FillAndExpand;
            searchBox.Completed += Entry_Completed;
            searchBox.TextChanged += searchBox_TextChanged;
            searchBox.Unfocused += searchBox_Unfocused;
            searchBox.FontFamily = calibri;

            var searchStack = new StackLayout
            {
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            searchStack.Children.Add(searchBox);

            searchRow.Children.Add(new Frame
            {
                HasShadow = false,
                CornerRadius = 20,
                Padding = new Thickness(15, 1, 15, 1),
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = searchStack
            });

            filterImage = new Image
            {
                Source = "filterIcon.png",
                Aspect = Aspect.AspectFit
            };
            filterFrame = new Frame
            {
                HasShadow = false,
                Padding = new Thickness(1),
                BackgroundColor = Color.Green,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                CornerRadius = 20,
                HeightRequest = 40,
                WidthRequest = 60,
                Content = filterImage
            };
            searchRow.Children.Add(filterFrame);
            searchBar.Children.Add(searchRow);

            FilterLayout = new StackLayout
            {
                Opacity = 0,
                IsVisible = false,
                WidthRequest = 150,
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.End
            };

            var filtersFrame = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.White,
                CornerRadius = 10,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(1)
            };
            var filtersStack = new StackLayout();

            Filters = new ListView
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                SeparatorVisibility = SeparatorVisibility.None,
                RowHeight = 50,
                BackgroundColor = Color.Transparent
            };
            Filters.ItemTapped += Filters_ItemTapped;
            Filters.IsEnabled = false;
            var filtersLoader = new FiltersTemplate { root = this };
            var filtersTemplate = new DataTemplate(filtersLoader.LoadDataTemplate);
            filtersLoader.parentValues = new object[]
            {
                filtersTemplate, Filters, filtersStack, filtersFrame,
                FilterLayout, searchBar, AttractionMenuRoot, this
            };
            Filters.ItemTemplate = filtersTemplate;
            filtersStack.Children.Add(Filters);

            var applyButton = new Button
            {
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                Margin = new Thickness(5),
                HeightRequest = 35,
                Text = "Apply"
            };
            applyButton.Clicked += Button_Clicked;
            applyButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            filtersStack.Children.Add(applyButton);
            filtersFrame.Content = filtersStack;
            FilterLayout.Children.Add(filtersFrame);
            searchBar.Children.Add(FilterLayout);
            AttractionMenuRoot.Children.Add(searchBar);

            GrayLayout = new AbsoluteLayout
            {
                BackgroundColor = Color.Gray,
                Opacity = 0,
                IsVisible = false
            };
            Place(GrayLayout, 0.5, 0.5, 1, 1);
            AttractionMenuRoot.Children.Add(GrayLayout);

            // Attraction info, shadow copy
            AttractionInfoShadow = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                IsVisible = false,
                Opacity = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Place(AttractionInfoShadow, 0.6, 0.52, 0.88, 0.7);

            var attractionInfoShadowFrame = new CustomFrame
            {
                HasShadow = false,
                CornerRadius = 10,
                BackgroundColor = Color.Black,
                Padding = new Thickness(1)
            };
            var attractionInfoShadowStack = new StackLayout
            {
                Opacity = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5
            };

            var mapLayoutShadow = new AbsoluteLayout
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 100,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            var mapLabelShadow = new Label();
            Place(mapLabelShadow, 0.5, 0.5, 1, 1);
            mapLayoutShadow.Children.Add(mapLabelShadow);
            attractionInfoShadowStack.Children.Add(mapLayoutShadow);

            attractionInfoShadowStack.Children.Add(new CachedImage
            {
                DownsampleToViewSize = true,
                HeightRequest = 50,
                WidthRequest = 50,
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.Transparent,
                Transformations = { new CircleTransformation() }
            });

            attractionInfoShadowStack.Children.Add(new Label
            {
                Text = "Shadow",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = titleColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                FontFamily = cooperBlack
            });

            attractionInfoShadowStack.Children.Add(new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Text = "Shadow",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontFamily = calibri
            });

            DescriptionShadow = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(10, 0, 10, 0),
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = calibri
            };
            attractionInfoShadowStack.Children.Add(DescriptionShadow);

            attractionInfoShadowStack.Children.Add(new Button
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                Margin = new Thickness(10, 0, 10, 0),
                HeightRequest = 35,
                Text = "Register Interest",
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                Padding = new Thickness(0),
                IsEnabled = false,
                FontFamily = calibri
            });

            attractionInfoShadowStack.Children.Add(new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black,
                Margin = new Thickness(0, 0, 0, 5),
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Shadow",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = calibri
            });

            dummyButton = new Button
            {
                MinimumHeightRequest = 50,
                Text = "Nothing"
            };
            attractionInfoShadowStack.Children.Add(dummyButton);

            attractionInfoShadowFrame.Content = attractionInfoShadowStack;
            AttractionInfoShadow.Children.Add(attractionInfoShadowFrame);
            AttractionMenuRoot.Children.Add(AttractionInfoShadow);

            // Attraction info
            AttractionInfo = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Opacity = 0
            };
            Place(AttractionInfo, 0.5, 0.5, 0.88, 0.7);

            AttractionInfoFrame = new CustomFrame
            {
                HasShadow = false,
                CornerRadius = 10,
                BackgroundColor = Color.White,
                Padding = new Thickness(1)
            };
            var infoStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5
            };

            MapLayout = new AbsoluteLayout
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 100,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            infoStack.Children.Add(MapLayout);

            AttractionImage = new CachedImage
            {
                DownsampleToViewSize = true,
                HeightRequest = 50,
                WidthRequest = 50,
                Aspect = Aspect.AspectFit,
                BackgroundColor = Color.White,
                Transformations = { new CircleTransformation() }
            };
            infoStack.Children.Add(AttractionImage);

            AttractionName = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = titleColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                FontFamily = cooperBlack
            };
            infoStack.Children.Add(AttractionName);

            Prices = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontFamily = calibri
            };
            infoStack.Children.Add(Prices);

            Description = new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(10, 0, 10, 0),
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = calibri
            };
            infoStack.Children.Add(Description);

            RegisterButton = new Button
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                Margin = new Thickness(10, 0, 10, 0),
                HeightRequest = 35,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Text = "Register Interest",
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                Padding = new Thickness(0),
                IsEnabled = false,
                FontFamily = calibri
            };
            infoStack.Children.Add(RegisterButton);

            MinimumNumber = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(0, 0, 0, 5),
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = calibri
            };
            infoStack.Children.Add(MinimumNumber);

            AttractionBanner = new AdBanner
            {
                BackgroundColor = Color.Transparent,
                MinimumHeightRequest = 50,
                Size = AdBanner.Sizes.Standardbanner,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            infoStack.Children.Add(AttractionBanner);

            AttractionInfoFrame.Content = infoStack;
            AttractionInfo.Children.Add(AttractionInfoFrame);
            AttractionMenuRoot.Children.Add(AttractionInfo);

            // Registration, shadow copy
            AttractionRegistrationShadow = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(0),
                Opacity = 0,
                IsVisible = false
            };
            Place(AttractionRegistrationShadow, 0.55, 0.95, 0.75, 0.3);

            var registrationShadowFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 10,
                BackgroundColor = Color.Black,
                Padding = new Thickness(0, 2, 0, 2)
            };

            AttractionRegistrationStackShadow = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Opacity = 0,
                Spacing = 5,
                VerticalOptions = LayoutOptions.Start
            };

            var numberOfPeopleRowShadow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            NumberOfPeopleLabelShadow = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = titleColor,
                Text = "How many of you?",
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = calibri
            };
            numberOfPeopleRowShadow.Children.Add(NumberOfPeopleLabelShadow);

            NumberOfPeopleShadow = new Entry
            {
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40,
                Placeholder = "2",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)),
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                FontFamily = calibri
            };
            numberOfPeopleRowShadow.Children.Add(NumberOfPeopleShadow);
            AttractionRegistrationStackShadow.Children.Add(numberOfPeopleRowShadow);

            StartDatePickerShadow = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "When are you available?",
                TextColor = titleColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = calibri
            };
            AttractionRegistrationStackShadow.Children.Add(StartDatePickerShadow);

            var datesRowShadow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            StartDateShadow = new DatePicker
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DatePicker)),
                HorizontalOptions = LayoutOptions.End,
                Format = "dd-MM-yyy",
                FontFamily = calibri
            };
            datesRowShadow.Children.Add(StartDateShadow);

            EndDatePickerShadow = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = "to",
                TextColor = titleColor,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = calibri
            };
            datesRowShadow.Children.Add(EndDatePickerShadow);

            EndDateShadow = new DatePicker
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DatePicker)),
                Format = "dd-MM-yyy",
                FontFamily = calibri
            };
            datesRowShadow.Children.Add(EndDateShadow);
            AttractionRegistrationStackShadow.Children.Add(datesRowShadow);

            AttractionRegistrationStackShadow.Children.Add(new Button
            {
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 35,
                VerticalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                Margin = new Thickness(10, 0, 10, 10),
                IsEnabled = false,
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                Text = "Confirm",
                FontFamily = calibri
            });

            registrationShadowFrame.Content = AttractionRegistrationStackShadow;
            AttractionRegistrationShadow.Children.Add(registrationShadowFrame);
            AttractionMenuRoot.Children.Add(AttractionRegistrationShadow);

            // Registration
            AttractionRegistration = new StackLayout
            {
                Padding = new Thickness(0),
                Opacity = 0,
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Place(AttractionRegistration, 0.5, 0.94, 0.75, 0.3);

            var registrationFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 10,
                BackgroundColor = Color.White,
                Padding = new Thickness(0, 2, 0, 2)
            };

            AttractionRegistrationStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 5,
                VerticalOptions = LayoutOptions.Start
            };

            var numberOfPeopleRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            NumberOfPeopleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = titleColor,
                Text = "How many of you?",
                VerticalTextAlignment = TextAlignment.Center,
                FontFamily = calibri
            };
            numberOfPeopleRow.Children.Add(NumberOfPeopleLabel);

            NumberOfPeople = new CustomPicker
            {
                HorizontalOptions = LayoutOptions.End,
                WidthRequest = 40,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(CustomPicker)),
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                FontFamily = calibri
            };
            numberOfPeopleRow.Children.Add(NumberOfPeople);
            AttractionRegistrationStack.Children.Add(numberOfPeopleRow);

            StartDatePicker = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Text = "When are you available?",
                TextColor = titleColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontFamily = calibri
            };
            AttractionRegistrationStack.Children.Add(StartDatePicker);

            var datesRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            StartDate = new DatePicker
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DatePicker)),
                HorizontalOptions = LayoutOptions.End,
                Format = "dd-MM-yyy",
                FontFamily = calibri
            };
            datesRow.Children.Add(StartDate);

            EndDatePicker = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = "to",
                TextColor = titleColor,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = calibri
            };
            datesRow.Children.Add(EndDatePicker);

            EndDate = new DatePicker
            {
                HorizontalOptions = LayoutOptions.Start,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DatePicker)),
                Format = "dd-MM-yyy",
                FontFamily = calibri
            };
            datesRow.Children.Add(EndDate);
            AttractionRegistrationStack.Children.Add(datesRow);

            ConfirmButton = new Button
            {
                FontAttributes = FontAttributes.Bold,
                HeightRequest = 35,
                VerticalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                Margin = new Thickness(10, 0, 10, 10),
                IsEnabled = false,
                BackgroundColor = Color.Green,
                TextColor = Color.White,
                Text = "Confirm",
                FontFamily = calibri
            };
            AttractionRegistrationStack.Children.Add(ConfirmButton);

            registrationFrame.Content = AttractionRegistrationStack;
            AttractionRegistration.Children.Add(registrationFrame);
            AttractionMenuRoot.Children.Add(AttractionRegistration);

            Content = AttractionMenuRoot;
        }
    }
}
