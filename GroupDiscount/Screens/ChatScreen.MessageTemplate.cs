/*
 * Builds the chat list's row template: each message shows as a rounded, shadowed frame holding a
 * horizontal row of a left avatar, a stack of sender name and message text, and a right avatar.
 * Nearly every visual choice is data-bound, so the bound message item decides the bubble's colour,
 * its horizontal placement, the text colour, the name's alignment, and the source and size of each
 * avatar. The name and message labels get their font from the platform switch in
 * MessageFontFamily.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;

namespace GroupDiscount.Screens
{
    public partial class ChatScreen : ContentPage
    {
        private static DataTemplate CreateMessageTemplate()
        {
            // The factory lambda runs once for each cell the list creates, so each row gets its
            // own frame, labels and images, while only the bindings differ between rows.
            return new DataTemplate(() =>
            {
                // The cell is disabled so tapping a message row does not select it.
                var cell = new ViewCell { IsEnabled = false };

                var frame = new Frame
                {
                    Margin = new Thickness(10),
                    HasShadow = true,
                    Padding = new Thickness(1),
                    CornerRadius = 15f
                };
                // The bound colour fills the whole bubble, because the row inside it is
                // transparent.
                frame.SetBinding(VisualElement.BackgroundColorProperty, "color");
                // The bound "location" value sets the frame's HorizontalOptions, which is how one
                // message can sit at the start of the row and another at the end.
                frame.SetBinding(View.HorizontalOptionsProperty, "location");

                var row = new StackLayout
                {
                    BackgroundColor = Color.Transparent,
                    Orientation = StackOrientation.Horizontal
                };

                // Downsampling to view size decodes the image at the bound width and height
                // instead of at full resolution.
                var leftImage = new CachedImage { DownsampleToViewSize = true };
                leftImage.SetBinding(CachedImage.SourceProperty, "imageLeft");
                leftImage.SetBinding(VisualElement.WidthRequestProperty, "widhtLeft");
                leftImage.SetBinding(VisualElement.HeightRequestProperty, "heightLeft");
                leftImage.FadeAnimationEnabled = true;
                leftImage.Margin = new Thickness(5);
                leftImage.Aspect = Aspect.AspectFill;
                // CircleTransformation crops the avatar to a circle after loading, which suits the
                // AspectFill crop set above.
                leftImage.Transformations.Add(new CircleTransformation());

                var leftImageLayout = new StackLayout();
                leftImageLayout.Children.Add(leftImage);
                row.Children.Add(leftImageLayout);

                // FillAndExpand lets the text take all width the two avatars leave, so long
                // messages wrap between them.
                var textLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                var userLabel = new Label();
                userLabel.SetBinding(Label.TextProperty, "Username");
                userLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                userLabel.SetBinding(Label.TextColorProperty, "textColor");
                userLabel.VerticalOptions = LayoutOptions.Start;
                userLabel.VerticalTextAlignment = TextAlignment.Start;
                // Only the name's alignment is bound; the message text keeps the layout's default.
                userLabel.SetBinding(View.HorizontalOptionsProperty, "alignment");
                userLabel.LineBreakMode = LineBreakMode.WordWrap;
                userLabel.FontFamily = MessageFontFamily();
                textLayout.Children.Add(userLabel);

                var messageLabel = new Label();
                messageLabel.SetBinding(Label.TextProperty, "Message");
                messageLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                messageLabel.SetBinding(Label.TextColorProperty, "textColor");
                messageLabel.VerticalOptions = LayoutOptions.Start;
                messageLabel.VerticalTextAlignment = TextAlignment.Start;
                messageLabel.LineBreakMode = LineBreakMode.WordWrap;
                messageLabel.FontFamily = MessageFontFamily();
                textLayout.Children.Add(messageLabel);

                row.Children.Add(textLayout);

                // Mirrors the left avatar, reading its source, width and height from the "Right"
                // item properties.
                var rightImage = new CachedImage { DownsampleToViewSize = true };
                rightImage.SetBinding(CachedImage.SourceProperty, "imageRight");
                rightImage.SetBinding(VisualElement.WidthRequestProperty, "widhtRight");
                rightImage.SetBinding(VisualElement.HeightRequestProperty, "heightRight");
                rightImage.Margin = new Thickness(5);
                rightImage.Aspect = Aspect.AspectFill;
                rightImage.FadeAnimationEnabled = true;
                rightImage.Transformations.Add(new CircleTransformation());

                var rightImageLayout = new StackLayout();
                rightImageLayout.Children.Add(rightImage);
                row.Children.Add(rightImageLayout);

                frame.Content = row;
                cell.View = frame;
                return cell;
            });
        }

        /// <summary>
        /// Android refers to the font by asset file name and family after "#", while iOS uses the
        /// family name alone; any other platform gets null and so keeps its default font.
        /// </summary>
        private static string MessageFontFamily()
        {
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
