/*
 * Builds the data template for member list cells: each cell is a horizontal row holding a bound
 * picture and a vertical stack of three bound text labels. The template calls CreateMemberLabel
 * once per text line, so all three labels share one style and differ only in the property they
 * bind to.
 */
using FFImageLoading;
using FFImageLoading.Transformations;

using GroupDiscount.Custom_Renderers;

using Microcharts;
using Microcharts.Forms;

using Microsoft.AspNet.SignalR.Client;

using Xamarin.Forms;

namespace GroupDiscount.Screens
{
    public partial class ChatScreen : ContentPage
    {
        private DataTemplate CreateMemberCellTemplate()
        {
            // The factory runs for each cell created, so every cell gets its own views, bound to
            // that cell's item.
            return new DataTemplate(() =>
            {
                var memberRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal
                };

                // A 25-unit icon with a 10-unit margin on every side takes 45 units of the row's
                // width; it shows the member's picture.
                memberRow.Children.Add(new Image
                {
                    Margin = new Thickness(10),
                    HeightRequest = 25,
                    WidthRequest = 25,
                    Aspect = Aspect.AspectFit
                });
                // Index 0 is the image because it was the first child added.
                memberRow.Children[0].SetBinding(Image.SourceProperty, "memberImage");

                var memberDetails = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };
                // The order of these adds sets the top-to-bottom order: name, then number, then
                // dates.
                memberDetails.Children.Add(CreateMemberLabel("memberName"));
                memberDetails.Children.Add(CreateMemberLabel("memberNumber"));
                memberDetails.Children.Add(CreateMemberLabel("memberDates"));

                memberRow.Children.Add(memberDetails);

                return new ViewCell { View = memberRow };
            });
        }

        private static Label CreateMemberLabel(string bindingPath)
        {
            var label = new Label
            {
                TextColor = Color.FromRgb(47, 85, 151),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                FontFamily = Device.RuntimePlatform == Device.iOS
                    ? "Calibri"
                    : Device.RuntimePlatform == Device.Android ? "Calibri.ttf#Calibri" : null
            };
            // The binding path names a property on the cell's bound item.
            label.SetBinding(Label.TextProperty, bindingPath);
            return label;
        }
    }
}
