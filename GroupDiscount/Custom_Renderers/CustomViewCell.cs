/*
 * ViewCell that exposes a bindable SelectedItemBackgroundColor, default Transparent; the cell's
 * own code never reads the value.
 */
using Xamarin.Forms;

namespace GroupDiscount.Custom_Renderers
{
    public class CustomViewCell : ViewCell
    {
        /// <summary>
        /// Because the property is bindable, it can be set per cell from XAML or bound; the CLR
        /// property only wraps GetValue and SetValue.
        /// </summary>
        public static readonly BindableProperty SelectedItemBackgroundColorProperty =
BindableProperty.Create(propertyName: "SelectedItemBackgroundColor",
   returnType: typeof(Color),
   declaringType: typeof(CustomViewCell),
   defaultValue: Color.Transparent);

        public Color SelectedItemBackgroundColor
        {
            get { return (Color)GetValue(SelectedItemBackgroundColorProperty); }
            set { SetValue(SelectedItemBackgroundColorProperty, value); }
        }

        public CustomViewCell()
        {

        }
        
    }
}
