using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;
using FFImageLoading.Transformations;
using GroupDiscount.AppResources;
using GroupDiscount.DataObjects;
using static GroupDiscount.DataObjects.Message;
using SkiaSharp;
using Microsoft.AppCenter.Analytics;
using Plugin.Media;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using static GroupDiscount.DataObjects.Enums;
using GroupDiscount.Custom_Renderers;
using Xamarin.Essentials;
using FFImageLoading;
using System.Net.Http;
using System.Net.NetworkInformation;

namespace GroupDiscount.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatScreen : ContentPage
    {
        public ChatScreen()
        {
            InitializeComponent();
        }

        private static string GetOptionFontFamily()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    // iOS looks up a bundled font by its registered name, so the bare family name
                    // is enough here.
                    return "cooperblack";
                case Device.Android:
                    // Android resolves fonts as "asset file#family name"; without the file part
                    // the label falls back to the default font.
                    return "cooperblack.ttf#Cooper Black";
                default:
                    // On other platforms null leaves the label on the default font.
                    return null;
            }
        }

        private static Image CreateOptionIcon()
        {
            var optionIcon = new Image
            {
                Margin = new Thickness(10),
                HeightRequest = 25,
                WidthRequest = 25,
                Aspect = Aspect.AspectFit
            };
            // Binds by property name, so every item shown in an option list must expose
            // "optionIcon"; a misspelt name leaves the icon empty without an error.
            optionIcon.SetBinding(Image.SourceProperty, "optionIcon");
            return optionIcon;
        }

        private static Label CreateOptionLabel()
        {
            var optionLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = GetOptionFontFamily()
            };
            optionLabel.SetBinding(Label.TextProperty, "optionText");
            return optionLabel;
        }

        private static StackLayout CreateOptionRow(Image optionIcon, Label optionLabel)
        {
            var row = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            row.Children.Add(optionIcon);
            row.Children.Add(optionLabel);
            return row;
        }

        private DataTemplate CreateOptionTemplate()
        {
            // The factory runs once per row, so each cell gets its own icon and label instances.
            return new DataTemplate(() =>
            {
                var optionLabel = CreateOptionLabel();
                optionLabel.TextColor = Color.FromHex("#2F5597");

                return new ViewCell
                {
                    View = CreateOptionRow(CreateOptionIcon(), optionLabel)
                };
            });
        }

        /// <summary>
        /// Builds rows for the menu whose items can be switched off and coloured; each item must
        /// expose "enabled" and "color" as well as the icon and caption.
        /// </summary>
        private DataTemplate CreateSwitchableOptionTemplate()
        {
            return new DataTemplate(() =>
            {
                var optionLabel = CreateOptionLabel();
                // Each item supplies its own text colour through "color", unlike the fixed colour
                // in the plain menu.
                optionLabel.SetBinding(Label.TextColorProperty, "color");

                var cell = new ViewCell
                {
                    View = CreateOptionRow(CreateOptionIcon(), optionLabel)
                };
                // Binding IsEnabled on the cell rather than the view lets a disabled item refuse
                // selection in the list.
                cell.SetBinding(Cell.IsEnabledProperty, "enabled");
                return cell;
            });
        }
    }
}
