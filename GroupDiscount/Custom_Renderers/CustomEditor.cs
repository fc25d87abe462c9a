/*
 * Editor that invalidates its measure on every text change, so the surrounding layout measures it
 * again as its content grows or shrinks.
 */
using Xamarin.Forms;

namespace GroupDiscount.Custom_Renderers
{
    public class CustomEditor : Editor
    {
        ~CustomEditor()
        {
            this.TextChanged -= CustomEditor_TextChanged;
        }

        public CustomEditor()
        {
            this.TextChanged += CustomEditor_TextChanged;
        }

        private void CustomEditor_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.InvalidateMeasure();
        }
    }
}
