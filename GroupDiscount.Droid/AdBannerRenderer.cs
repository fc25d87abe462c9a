/*
 * Shows an ad banner for the shared AdBanner view. OnElementChanged moves the startAD and stopAD
 * handlers from the old element to the new one. StartAd destroys any current AdView, sets up a new
 * one with the element's size and the event's keywords, and loads it. StopAd destroys the current
 * view.
 */
using System;
using Android.Content;
using Android.Gms.Ads;
using GroupDiscount.Custom_Renderers;
using GroupDiscount.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(AdBanner), typeof(AdBannerRenderer))]
namespace GroupDiscount.Droid
{
    /// <summary>
    /// The banner under an AdBanner: startAD loads an ad with the keywords, stopAD takes it down. A loaded
    /// ad is reported to the pages as MessagingCenter "AdEvent" "loaded".
    /// </summary>
    public class AdBannerRenderer : ViewRenderer<AdBanner, AdView>
    {
        private static readonly AdSize[] sizes = { AdSize.Banner, AdSize.LargeBanner, AdSize.MediumRectangle, AdSize.FullBanner, AdSize.Leaderboard, AdSize.SmartBanner };

        public AdBannerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<AdBanner> e)
        {
            base.OnElementChanged(e);
            // Unhooking the old element stops a detached AdBanner from still driving this
            // renderer's native view.
            if (e.OldElement != null)
            {
                e.OldElement.startAD -= StartAd;
                e.OldElement.stopAD -= StopAd;
            }
            if (e.NewElement != null)
            {
                e.NewElement.startAD += StartAd;
                e.NewElement.stopAD += StopAd;
            }
        }

        private void StartAd(object sender, EventArgs e)
        {
            Control?.Destroy();
            var request = new AdRequest.Builder();
            // e must be an AdArgs; any other EventArgs throws InvalidCastException at this cast.
            foreach (string keyword in ((AdArgs)e).keywords)
                request.AddKeyword(keyword);
            // Element.Size is cast to int and indexes sizes, so its values must run 0 to 5 in that
            // array's order; for example, 2 picks MediumRectangle.
            SetNativeControl(new AdView(Context) { AdSize = sizes[(int)Element.Size], AdUnitId = "ca-app-pub-3940256099942544/6300978111", AdListener = new Listener() });
            Control.LoadAd(request.Build());
        }

        private void StopAd(object sender, EventArgs e)
        {
            Control?.Destroy();
        }

        private class Listener : AdListener
        {
            public override void OnAdLoaded()
            {
                MessagingCenter.Send<object, string>(this, "AdEvent", "loaded");
            }
        }
    }
}
