using System;
using System.IO;
using SkiaSharp;
using Xamarin.Forms;

[assembly: Dependency(typeof(GroupDiscount.Droid.ImageResizer_Android))]
namespace GroupDiscount.Droid
{
    /// <summary>
    /// Scales the picked photo to width x height for the profile image upload, kept in the file's
    /// own format: PNG for a .png file, JPEG otherwise (the upload is named after the extension).
    /// </summary>
    public class ImageResizer_Android : IImageResizer
    {
        public byte[] ResizeImage(string filePath, float widht, float height)
        {
            using (var original = SKBitmap.Decode(filePath))
            using (var resized = original.Resize(new SKImageInfo((int)widht, (int)height), SKFilterQuality.High))
            using (var image = SKImage.FromBitmap(resized))
            {
                var format = Path.GetExtension(filePath).Equals(".png", StringComparison.OrdinalIgnoreCase) ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg;
                using (var data = image.Encode(format, 90))
                    return data.ToArray();
            }
        }
    }
}
