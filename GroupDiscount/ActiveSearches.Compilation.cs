using FFImageLoading.Transformations;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GroupDiscount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActiveSearches : ContentPage
    {
    }
}
