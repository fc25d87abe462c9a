// Registers the Android implementations the shared code fetches from DependencyService.
[assembly: Xamarin.Forms.Dependency(typeof(GroupDiscount.Droid.DBLocator_Android))]
[assembly: Xamarin.Forms.Dependency(typeof(GroupDiscount.Droid.CalculateTextWidth_Android))]
