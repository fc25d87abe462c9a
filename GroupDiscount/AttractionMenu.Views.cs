#pragma warning disable 1591
using Xamarin.Forms;

namespace GroupDiscount {
    public partial class AttractionMenu : Xamarin.Forms.ContentPage {
        
        private Xamarin.Forms.AbsoluteLayout AttractionMenuRoot;
        private Xamarin.Forms.ScrollView AttractionView;
        private Xamarin.Forms.Grid attractionItems;
        private Xamarin.Forms.Label NoAttractions;
        private Xamarin.Forms.AbsoluteLayout LoadingLayout;
        private Xamarin.Forms.ActivityIndicator SpinningWheel;
        private Xamarin.Forms.Frame filterFrameShadow;
        private Xamarin.Forms.StackLayout filterShadow;
        private Xamarin.Forms.ListView FiltersShadow;
        private Custom_Renderers.CustomEntry searchBox;
        private Xamarin.Forms.Frame filterFrame;
        private Xamarin.Forms.Image filterImage;
        private Xamarin.Forms.StackLayout FilterLayout;
        private Xamarin.Forms.ListView Filters;
        private Xamarin.Forms.AbsoluteLayout GrayLayout;
        private Xamarin.Forms.StackLayout AttractionInfoShadow;
        private Xamarin.Forms.Label DescriptionShadow;
        private Xamarin.Forms.Button dummyButton;
        private Xamarin.Forms.StackLayout AttractionInfo;
        private Custom_Renderers.CustomFrame AttractionInfoFrame;
        private Xamarin.Forms.AbsoluteLayout MapLayout;
        private FFImageLoading.Forms.CachedImage AttractionImage;
        private Xamarin.Forms.Label AttractionName;
        private Xamarin.Forms.Label Prices;
        private Xamarin.Forms.Label Description;
        private Xamarin.Forms.Button RegisterButton;
        private Xamarin.Forms.Label MinimumNumber;
        private Custom_Renderers.AdBanner AttractionBanner;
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
        private Custom_Renderers.CustomPicker NumberOfPeople;
        private Xamarin.Forms.Label StartDatePicker;
        private Xamarin.Forms.DatePicker StartDate;
        private Xamarin.Forms.Label EndDatePicker;
        private Xamarin.Forms.DatePicker EndDate;
        private Xamarin.Forms.Button ConfirmButton;

        /// <summary>
        /// Item template for the FiltersShadow list. It builds the same cell as FiltersTemplate, so
        /// the shadow rows keep the same size and order as the visible filter rows.
        /// </summary>
        private sealed class FiltersShadowTemplate
        {
            internal AttractionMenu root;
            internal object[] parentValues;

            internal object LoadDataTemplate() => CreateFilterCell();
        }

        /// <summary>
        /// Item template for the Filters list. The cell layout lives only in CreateFilterCell, so a
        /// change there reaches both lists together and they cannot drift apart.
        /// </summary>
        private sealed class FiltersTemplate
        {
            internal AttractionMenu root;
            internal object[] parentValues;

            internal object LoadDataTemplate() => CreateFilterCell();
        }
        
        /// <summary>
        /// Loads the page XAML first, then looks up each named element. The lookups only work after
        /// LoadFromXaml has built the tree. Each string must match an x:Name in the XAML exactly,
        /// or the field is not filled.
        /// </summary>
        private void __InitComponentRuntime() {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml<AttractionMenu>(this, typeof(AttractionMenu));
            AttractionMenuRoot = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.AbsoluteLayout>(this, "AttractionMenuRoot");
            AttractionView = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ScrollView>(this, "AttractionView");
            attractionItems = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Grid>(this, "attractionItems");
            NoAttractions = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>(this, "NoAttractions");
            LoadingLayout = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.AbsoluteLayout>(this, "LoadingLayout");
            SpinningWheel = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ActivityIndicator>(this, "SpinningWheel");
            filterFrameShadow = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Frame>(this, "filterFrameShadow");
            filterShadow = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "filterShadow");
            FiltersShadow = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ListView>(this, "FiltersShadow");
            searchBox = Xamarin.Forms.NameScopeExtensions.FindByName<Custom_Renderers.CustomEntry>(this, "searchBox");
            filterFrame = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Frame>(this, "filterFrame");
            filterImage = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Image>(this, "filterImage");
            FilterLayout = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "FilterLayout");
            Filters = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ListView>(this, "Filters");
            GrayLayout = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.AbsoluteLayout>(this, "GrayLayout");
            AttractionInfoShadow = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "AttractionInfoShadow");
            DescriptionShadow = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>(this, "DescriptionShadow");
            dummyButton = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Button>(this, "dummyButton");
            AttractionInfo = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "AttractionInfo");
            AttractionInfoFrame = Xamarin.Forms.NameScopeExtensions.FindByName<Custom_Renderers.CustomFrame>(this, "AttractionInfoFrame");
            MapLayout = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.AbsoluteLayout>(this, "MapLayout");
            AttractionImage = Xamarin.Forms.NameScopeExtensions.FindByName<FFImageLoading.Forms.CachedImage>(this, "AttractionImage");
            AttractionName = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>(this, "AttractionName");
            Prices = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>(this, "Prices");
            Description = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>(this, "Description");
            RegisterButton = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Button>(this, "RegisterButton");
            MinimumNumber = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>(this, "MinimumNumber");
            AttractionBanner = Xamarin.Forms.NameScopeExtensions.FindByName<Custom_Renderers.AdBanner>(this, "AttractionBanner");
            AttractionRegistrationShadow = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "AttractionRegistrationShadow");
            AttractionRegistrationStackShadow = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "AttractionRegistrationStackShadow");
            NumberOfPeopleLabelShadow = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>(this, "NumberOfPeopleLabelShadow");
            NumberOfPeopleShadow = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Entry>(this, "NumberOfPeopleShadow");
            StartDatePickerShadow = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>(this, "StartDatePickerShadow");
            StartDateShadow = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.DatePicker>(this, "StartDateShadow");
            EndDatePickerShadow = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>(this, "EndDatePickerShadow");
            EndDateShadow = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.DatePicker>(this, "EndDateShadow");
            AttractionRegistration = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "AttractionRegistration");
            AttractionRegistrationStack = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.StackLayout>(this, "AttractionRegistrationStack");
            NumberOfPeopleLabel = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>(this, "NumberOfPeopleLabel");
            NumberOfPeople = Xamarin.Forms.NameScopeExtensions.FindByName<Custom_Renderers.CustomPicker>(this, "NumberOfPeople");
            StartDatePicker = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>(this, "StartDatePicker");
            StartDate = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.DatePicker>(this, "StartDate");
            EndDatePicker = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>(this, "EndDatePicker");
            EndDate = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.DatePicker>(this, "EndDate");
            ConfirmButton = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Button>(this, "ConfirmButton");
        }
        
        /// <summary>
        /// Builds a horizontal row with a 25 by 25 image and a label bound to the item's
        /// attractionType. The 5 unit margins and the image size match CreateFilterCell, so rows
        /// from both builders come out the same height.
        /// </summary>
        private static Xamarin.Forms.ViewCell CreateAttractionTypeCell() {
            Xamarin.Forms.StackLayout layout = new Xamarin.Forms.StackLayout {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                Margin = new Xamarin.Forms.Thickness(5d),
                Orientation = Xamarin.Forms.StackOrientation.Horizontal
            };
            Xamarin.Forms.Image image = new Xamarin.Forms.Image {
                Margin = new Xamarin.Forms.Thickness(5d),
                HeightRequest = 25d,
                WidthRequest = 25d
            };
            layout.Children.Add(image);
            Xamarin.Forms.Label label = new Xamarin.Forms.Label();
            label.SetBinding(Xamarin.Forms.Label.TextProperty, "attractionType");
            layout.Children.Add(label);
            return new Xamarin.Forms.ViewCell { View = layout };
        }
        
        /// <summary>
        /// Builds one filter row: a checkbox image bound to the item's checkbox value and a label
        /// bound to attractionType. Bindings resolve against each row's BindingContext, so the item
        /// type must expose checkbox, id and attractionType under these exact names. A misspelled
        /// path leaves the element blank without an error.
        /// </summary>
        private static Xamarin.Forms.ViewCell CreateFilterCell() {
            Xamarin.Forms.StackLayout layout = new Xamarin.Forms.StackLayout {
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                Margin = new Xamarin.Forms.Thickness(5d),
                Orientation = Xamarin.Forms.StackOrientation.Horizontal
            };
            Xamarin.Forms.Image checkbox = new Xamarin.Forms.Image {
                Margin = new Xamarin.Forms.Thickness(5d),
                HeightRequest = 25d,
                WidthRequest = 25d
            };
            checkbox.SetBinding(Xamarin.Forms.Image.SourceProperty, "checkbox");
            // The checkbox and the label both carry the item's id in ClassId, so the id can be
            // read from whichever of the two was hit.
            checkbox.SetBinding(Xamarin.Forms.Element.ClassIdProperty, "id");
            layout.Children.Add(checkbox);
            
            // Fonts are named differently per platform. iOS takes the registered font name.
            // Android takes the asset file name followed by '#' and the family name. On any other
            // platform fontFamily stays null, and the label uses the default font.
            string fontFamily = null;
            switch (Xamarin.Forms.Device.RuntimePlatform) {
                case Xamarin.Forms.Device.iOS:
                    fontFamily = "cooperblack";
                    break;
                case Xamarin.Forms.Device.Android:
                    fontFamily = "cooperblack.ttf#Cooper Black";
                    break;
            }
            // The size comes from the platform's Small named size for labels, so it follows the
            // platform's own scale rather than a fixed value.
            Xamarin.Forms.Label label = new Xamarin.Forms.Label {
                FontSize = Xamarin.Forms.Device.GetNamedSize(Xamarin.Forms.NamedSize.Small, typeof(Xamarin.Forms.Label)),
                TextColor = new Xamarin.Forms.Color(0.18431372940540314, 0.3333333432674408, 0.5921568870544434, 1d),
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.Start,
                FontFamily = fontFamily
            };
            label.SetBinding(Xamarin.Forms.Label.TextProperty, "attractionType");
            label.SetBinding(Xamarin.Forms.Element.ClassIdProperty, "id");
            layout.Children.Add(label);
            return new Xamarin.Forms.ViewCell { View = layout };
        }
    }
}
