/*
 * Builds, in code, the list cell for one chat group member: a round 50x50 picture beside a column
 * holding the name with a Report button, then the number and the dates. Every shown value comes
 * from bindings to the row's item, so the cell holds no data of its own. The Report button sends
 * its clicks to the enclosing page's handler through root. Its ClassId carries the bound user id,
 * so that one shared handler can tell which member's button was pressed.
 */
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GroupDiscount.Screens
{
    public partial class ChatScreen : ContentPage
    {
        private sealed partial class MemberRowTemplate
        {
            /// <summary>
            /// Each call builds a new ViewCell and returns it typed as object. The only thing the
            /// cells share is the click handler on root.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var row = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                var memberImage = new CachedImage
                {
                    Margin = new Thickness(10),
                    HeightRequest = 50,
                    WidthRequest = 50,
                    Aspect = Aspect.AspectFit
                };
                // The path "memberImage" is looked up by name on the row's item. If the name is
                // misspelled or the property is missing, the picture stays empty and no exception
                // is thrown.
                memberImage.SetBinding(CachedImage.SourceProperty, "memberImage");
                // The transformation crops the loaded picture to a circle. With a margin of 10 on
                // each side, the 50x50 picture takes up a 70x70 slot in the row.
                memberImage.Transformations.Add(new CircleTransformation());
                row.Children.Add(memberImage);

                var details = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 2,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                // The header puts the name and the Report button on one line. StartAndExpand on
                // the name pushes the End-aligned button to the right edge.
                var header = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(1),
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var nameLabel = new Label
                {
                    TextColor = Color.Green,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    FontFamily = CalibriFontFamily()
                };
                nameLabel.SetBinding(Label.TextProperty, "memberName");
                header.Children.Add(nameLabel);

                var reportButton = new Button
                {
                    Text = "Report",
                    Padding = new Thickness(1),
                    TextColor = Color.White,
                    BackgroundColor = Color.Green,
                    FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                    HeightRequest = 25,
                    WidthRequest = 50,
                    Margin = new Thickness(0, 0, 5, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                // Every cell subscribes the same page handler, so the handler must use the
                // sender's ClassId to know which row was clicked.
                reportButton.Clicked += root.Button_Clicked;
                // Visibility comes from each item's "visible" value, so the button can be hidden
                // row by row.
                reportButton.SetBinding(VisualElement.IsVisibleProperty, "visible");
                reportButton.SetBinding(Element.ClassIdProperty, "userid");
                header.Children.Add(reportButton);

                details.Children.Add(header);

                var numberLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    FontFamily = CalibriFontFamily()
                };
                // The number and the dates each get their own Small label, stacked under the
                // header with 2 units of spacing.
                numberLabel.SetBinding(Label.TextProperty, "memberNumber");
                details.Children.Add(numberLabel);

                var datesLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    FontFamily = CalibriFontFamily()
                };
                datesLabel.SetBinding(Label.TextProperty, "memberDates");
                details.Children.Add(datesLabel);

                row.Children.Add(details);

                // The outer horizontal row becomes the cell's content. FillAndExpand on the
                // details column gives it all the width left after the picture.
                cell.View = row;
                return cell;
            }

            private static string CalibriFontFamily()
            {
                // On iOS the font is named by its family name. On Android the font file name is
                // given, followed by "#" and the family name. Any other platform gets null, which
                // keeps the default font.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        return "Calibri";
                    case Device.Android:
                        return "Calibri.ttf#Calibri";
                    default:
                        return null;
                }
            }
        }
    }
}
