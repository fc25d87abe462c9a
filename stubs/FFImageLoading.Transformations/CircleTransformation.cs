// Stands in for FFImageLoading.Transformations' CircleTransformation: crops an image to a circle with an optional
// border. Headless no bitmap is decoded, so it only carries its settings (and the cache key they make).
using System.Globalization;
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
        public double BorderSize { get; set; }
        public string BorderHexColor { get; set; }

        public string Key => string.Format(CultureInfo.InvariantCulture, "CircleTransformation,borderSize={0},borderHexColor={1}", BorderSize, BorderHexColor);
    }
}
