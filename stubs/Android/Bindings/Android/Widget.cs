// Stand-in for Android.Widget.TextView (Mono.Android): a text view's paint, sized to the default
// text size (14sp) on the context's display.
using Android.Content;
using Android.Graphics;

namespace Android.Widget
{
    public class TextView : Java.Lang.Object
    {
        public TextView(Context context)
        {
            Paint = new Paint { TextSize = 14f * context.Resources.DisplayMetrics.ScaledDensity };
        }

        public Paint Paint { get; }
    }
}
