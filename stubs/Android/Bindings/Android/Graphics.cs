// Stand-in for Android.Graphics (Mono.Android): Paint measures text with SkiaSharp (the engine Android's
// own Canvas uses), Rect, and bitmaps decoded from drawable resources.
using System;
using SkiaSharp;

namespace Android.Graphics
{
    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
    }

    public class Paint : Java.Lang.Object
    {
        /// <summary>Text size in pixels (Android's default for a new Paint is 12).</summary>
        public float TextSize { get; set; } = 12f;

        /// <summary>The smallest rectangle, in pixels and relative to the baseline origin, enclosing text[start..end).</summary>
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            using (var paint = new SKPaint { TextSize = TextSize })
            {
                var box = new SKRect();
                paint.MeasureText(text.Substring(start, end - start), ref box);
                bounds.Left = (int)Math.Floor(box.Left);
                bounds.Top = (int)Math.Floor(box.Top);
                bounds.Right = (int)Math.Ceiling(box.Right);
                bounds.Bottom = (int)Math.Ceiling(box.Bottom);
            }
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int resourceId) { ResourceId = resourceId; }
        /// <summary>The drawable the bitmap was decoded from.</summary>
        public int ResourceId { get; }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Content.Res.Resources res, int id) => new Bitmap(id);
    }
}
