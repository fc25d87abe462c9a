/*
 * Label that carries an integer NumberOfLines value, default 0. The instance property and the
 * static Get/Set accessors all read and write the same BindableProperty, so they share one stored
 * value.
 */
using Xamarin.Forms;

namespace GroupDiscount.Custom_Renderers
{
    public class CustomLabel : Label
    {
        /// <summary>
        /// Registered as an attached property under the name "numberOflines", so the static
        /// accessors also work on objects that are not a CustomLabel.
        /// </summary>
        public static readonly BindableProperty NumberOfLinesProperty =
      BindableProperty.CreateAttached("numberOflines", typeof(int),
      typeof(CustomLabel), 0);

        public static int GetNumberOfLines(BindableObject view)
        {
            return (int)view.GetValue(NumberOfLinesProperty);
        }

        public static void SetNumberOfLines(BindableObject view, int value)
        {
            view.SetValue(NumberOfLinesProperty, value);
        }

        public int NumberOfLines
        {
            get { return (int)GetValue(NumberOfLinesProperty); }
            set { SetValue(NumberOfLinesProperty, value); }
        }

        public CustomLabel()
        {

        }
    }
}
