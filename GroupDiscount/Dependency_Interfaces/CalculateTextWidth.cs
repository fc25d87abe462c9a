/*
 * Contract for a platform service that measures text width as a double.
 */
using Xamarin.Forms;

namespace GroupDiscount.Dependency_Interfaces
{
    public interface CalculateTextWidth
    {
        double GetTextWidth(string text);
    }
}
