/*
 * Empty Picker subclass that adds no behaviour over the base control.
 */
using Xamarin.Forms;

namespace GroupDiscount.Custom_Renderers
{
    public class CustomPicker : Picker
    {
        public CustomPicker()
        {

        }
    }
}
