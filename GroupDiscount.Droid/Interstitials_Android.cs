/*
 * Loads and shows full-screen ads, keyed by an integer type. LoadInterstitialWithKeyword builds an
 * ad on the current activity and stores it under its type. DisplayInterstitial later shows it.
 */
using System.Collections.Generic;
using Android.Gms.Ads;
using GroupDiscount.Dependency_Interfaces;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(GroupDiscount.Droid.Interstitials_Android))]
namespace GroupDiscount.Droid
{
    /// <summary>
    /// Full-screen ads: one interstitial per type, loaded with the page's keywords and shown later.
    /// </summary>
    public class Interstitials_Android : Interstitials
    {
        private readonly Dictionary<int, InterstitialAd> interstitials = new Dictionary<int, InterstitialAd>();

        public void LoadInterstitialWithKeyword(int type, string[] keywords)
        {
            var request = new AdRequest.Builder();
            foreach (string keyword in keywords)
                request.AddKeyword(keyword);
            var interstitial = new InterstitialAd(CrossCurrentActivity.Current.Activity) { AdUnitId = "ca-app-pub-3940256099942544/1033173712" };
            interstitial.LoadAd(request.Build());
            // Loading the same type again replaces the stored ad, so only the newest one can be
            // shown.
            interstitials[type] = interstitial;
        }

        public void DisplayInterstitial(int type)
        {
            // An unknown type, or an ad not yet loaded, shows nothing and is not retried.
            if (interstitials.TryGetValue(type, out InterstitialAd interstitial) && interstitial.IsLoaded)
                interstitial.Show();
        }
    }
}
