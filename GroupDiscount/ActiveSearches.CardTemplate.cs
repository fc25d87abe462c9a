/*
 * Builds, in code, the list cell for one active search. An outer AbsoluteLayout holds a dark,
 * half-transparent frame behind a white frame. The white frame holds an inner AbsoluteLayout with
 * a round image, the name, a chat icon, the dates, a rotated bar chart and a progress text. Each
 * view binds to an activeSearchSummary property by its exact name, so renaming a property breaks
 * that binding without an error. Taps reach the page's TapGestureRecognizer_Tapped through root,
 * which must be set before LoadDataTemplate runs.
 */
using Microcharts;
using Microcharts.Forms;
using GroupDiscount.Custom_Renderers;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GroupDiscount
{
	public partial class ActiveSearches : ContentPage
	{
        private sealed partial class SearchCardTemplate
        {
            /// <summary>
            /// This is dereferenced on the first line of LoadDataTemplate, so leaving it null makes
            /// every call throw NullReferenceException.
            /// </summary>
            internal ActiveSearches root;

            /// <summary>
            /// Each call builds a new view tree and a new recognizer, so no view is shared between
            /// cells.
            /// </summary>
            internal object LoadDataTemplate()
            {
                        TapGestureRecognizer tgr = new TapGestureRecognizer();
                        tgr.Tapped += root.TapGestureRecognizer_Tapped;

                        Xamarin.Forms.AbsoluteLayout mainAbLayout = new Xamarin.Forms.AbsoluteLayout();

                        Frame framebackward = new Frame
                        {
                            HasShadow=false,
                            CornerRadius=10,
                            BackgroundColor=Color.Black,
                            Padding=1,
                            Opacity=0.5
                        };
                        // Only the back frame carries the item's index, stored in ClassId.
                        framebackward.SetBinding(ClassIdProperty, "index");

                        // The recognizer sits on the outer layout, which spans the whole card.
                        mainAbLayout.GestureRecognizers.Add(tgr);

                        // With AbsoluteLayoutFlags.All, x = (1 - width) * 0.8 = 0.04 and y = (1 -
                        // height) * 0.8 = 0.08. That shifts this frame right and down from the
                        // white one, so it shows as an offset edge.
                        mainAbLayout.Children.Add(framebackward, 
                            bounds: new Rectangle(0.8,0.8,0.95,0.9), 
                            flags: AbsoluteLayoutFlags.All
                            );

                        Frame frame = new Frame
                        {
                            HasShadow=false,
                            CornerRadius = 10,
                            BackgroundColor = Color.White,
                            Padding = 1
                        };
                        
                        // This frame is added second, so it draws above the dark one. Centred, it
                        // sits at x 0.025 and y 0.05.
                        mainAbLayout.Children.Add(frame,
                            bounds: new Rectangle(0.5, 0.5, 0.95, 0.9),
                            flags: AbsoluteLayoutFlags.All
                            );

                        AbsoluteLayout aBLayout = new AbsoluteLayout();
                        aBLayout.BackgroundColor = Color.Transparent;

                        // DownsampleToViewSize decodes the picture at the view's size rather than
                        // at full resolution.
                        var image = new FFImageLoading.Forms.CachedImage()
                        {
                            DownsampleToViewSize = true,
                            BackgroundColor = Color.Transparent,
                            Aspect = Aspect.AspectFit
                        };
                        image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "image");

                        // CircleTransformation crops the loaded picture to a circle.
                        image.Transformations.Add( new FFImageLoading.Transformations.CircleTransformation());
                        

                        // The image is 22% of the card's width, with its left edge at (1 - 0.22) *
                        // 0.05 ≈ 0.039.
                        aBLayout.Children.Add(
                            image, 
                            bounds: new Rectangle(0.05, 0.5, .22, 0.8), 
                            flags: AbsoluteLayoutFlags.All
                            );

                        // On Android the font is named by its file and family, separated by '#'.
                        // Platforms not listed fall back to the unset default.
                        OnPlatform<string> headerFontFamily = new OnPlatform<string>();
                        headerFontFamily.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "cooperblack" });
                        headerFontFamily.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "cooperblack.ttf#Cooper Black" });

                        // The colour is given as RGBA components in the 0 to 1 range.
                        Label btnClickheaderLabel = new Label
                        {
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                            FontAttributes=FontAttributes.Bold,
                            FontFamily=headerFontFamily,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            TextColor = new Color(0.18431372940540314, 0.3333333432674408, 0.5921568870544434, 1)
                };

                btnClickheaderLabel.SetBinding(Label.TextProperty, "name");

                aBLayout.Children.Add(btnClickheaderLabel,
                            new Rectangle(.75, 0.1, 0.6, 0.33),
                            AbsoluteLayoutFlags.All);

                var picImage = new Image();
                picImage.Aspect = Aspect.AspectFit;
                picImage.SetBinding(Image.SourceProperty, "chatIcon");

                // An x of 1.05 puts the left edge at (1 - 0.2) * 1.05 = 0.84 and the right edge at
                // 1.04, so the icon overhangs the card's right edge.
                aBLayout.Children.Add(picImage,
                    new Rectangle(
                        1.05,
                        0.05,
                        0.2,
                        0.3),
                    AbsoluteLayoutFlags.All);

                CustomLabel btnClickdateLabel = new CustomLabel
                {
                    NumberOfLines=1,
                    FontSize=Device.GetNamedSize(NamedSize.Small,typeof(Label)),
                    TextColor = Color.Black
                };
                btnClickdateLabel.SetBinding(Label.TextProperty, "dates");

                aBLayout.Children.Add(btnClickdateLabel,
                    new Rectangle(
                        .85,
                        .53,
                        .65,
                        .33),
                    AbsoluteLayoutFlags.All);

                // Rotation turns the chart through 90 degrees about its centre, so its tall,
                // narrow bounds lie across the card.
                ChartView chartView = new ChartView
                {
                    StyleId = "chartView",
                    Rotation=90
                };
                chartView.SetBinding(ChartView.ChartProperty, "Chart");
                
                    // A height of 2.2 is over twice the layout's height, giving y = (1 - 2.2) *
                    // 0.28 ≈ -0.34 before rotation.
                    aBLayout.Children.Add(chartView,
                    new Rectangle(.61, 0.28, .1, 2.2),
                    AbsoluteLayoutFlags.All);

                Label ProgressLabel = new Label();

                ProgressLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                ProgressLabel.TextColor = Color.Black;

                ProgressLabel.SetBinding(Label.TextProperty, "Progress");

                ProgressLabel.TextColor = Color.Black;

                ProgressLabel.HorizontalTextAlignment = TextAlignment.Center;

                ProgressLabel.VerticalTextAlignment = TextAlignment.Center;

                aBLayout.Children.Add(ProgressLabel,
                    new Rectangle(
                        .83,
                        0.88,
                        .65,
                        .33),
                    AbsoluteLayoutFlags.All);



                // The inner layout sits inside the white frame's 1-unit padding.
                frame.Content = aBLayout;

                // Return a ViewCell
                CustomViewCell viewCell = new CustomViewCell() { View = mainAbLayout };
                // This sets the colour the custom cell shows while it is selected.
                viewCell.SetValue(CustomViewCell.SelectedItemBackgroundColorProperty, new Color(1,0.7686274647712708,0.03529411926865578,1));



                return viewCell;
            }
        }
    }

    /// <summary>
    /// This is the binding source for the card. Each property name is a binding path and must match
    /// its string exactly, including lowercase.
    /// </summary>
    public class activeSearchSummary
    {
            public string name { get; set; }

            public string dates { get; set; }

            public ImageSource image { get; set; }

            /// <summary>
            /// The chart is shown by the rotated ChartView through its ChartProperty.
            /// </summary>
            public BarChart Chart { get; set; }

            public string Progress { get; set; }

            /// <summary>
            /// The index is bound to the back frame's ClassId.
            /// </summary>
            public int index { get; set; }


            public ImageSource chatIcon { get; set; }
    }
}
