/*
 * Measures how wide a string is when drawn with a default Android TextView's paint, and returns
 * the width in scaled density-independent units for use by shared Xamarin.Forms code.
 */
using GroupDiscount.Dependency_Interfaces;
using Xamarin.Forms;
using Android.Widget;
using Android.Graphics;
using GroupDiscount.Droid;
using Android.Content.Res;
using Android.Util;
using Xamarin.Forms.Platform.Android;
using Android.Runtime;

namespace GroupDiscount.Droid
{
    public class CalculateTextWidth_Android : CalculateTextWidth
    {        
        public double GetTextWidth(string text)
        {            
            Android.Graphics.Rect bounds = new Android.Graphics.Rect();
            var textView = new TextView(Xamarin.Forms.Forms.Context);
            var paint = textView.Paint;
            // GetTextBounds gives the tight bounding box of the drawn glyphs, in pixels.
            paint.GetTextBounds(text, 0, text.Length, bounds);
            int width = bounds.Width();
            
            // For example, 300 px at a scaled density of 3.0 gives 100.
            var widthDp = width / Resources.System.DisplayMetrics.ScaledDensity;
            return widthDp;

        }
    }
}
