/*
 * Xamarin.Forms routing effect whose ID "GrupOh.LabelShadowEffect" selects the platform effect;
 * the properties carry shadow radius, color and offset.
 */
using Xamarin.Forms;

namespace GroupDiscount.DataObjects
{
    public class ShadowEffect : RoutingEffect
    {
        public float Radius { get; set; }
        public Color Color { get; set; }
        public float DistanceX { get; set; }
        public float DistanceY { get; set; }
        public ShadowEffect() : base("GrupOh.LabelShadowEffect")
        {

        }
    }
}
