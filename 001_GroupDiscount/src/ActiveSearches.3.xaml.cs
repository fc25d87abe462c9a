using FFImageLoading.Transformations;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GroupDiscount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActiveSearches : ContentPage
    {
        /// <summary>
        /// Overlays start hidden or transparent; code must reveal them.
        /// </summary>
        public ActiveSearches()
        {
            // Named elements from the XAML stay null until this call builds the page.
            InitializeComponent();
        }
    }
}
