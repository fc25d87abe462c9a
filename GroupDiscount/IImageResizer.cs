/*
 * Contract that returns the image at a file path, resized to the given dimensions, as bytes.
 */
namespace GroupDiscount
{
    public interface IImageResizer
    {
        byte[] ResizeImage(string filePath, float widht, float height);
    }
}
