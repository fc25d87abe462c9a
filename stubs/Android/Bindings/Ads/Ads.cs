// Stand-in for the Google Mobile Ads binding (Android.Gms.Ads): a plain ad network that serves a blank ad
// at once; every ad put on screen (a loaded banner, a shown interstitial) is counted in Phone.AdsShown.
using System.Collections.Generic;
using Android.Content;
using GroupDiscount.Stubs;

namespace Android.Gms.Ads
{
    public class AdRequest : Java.Lang.Object
    {
        AdRequest(ICollection<string> keywords) { Keywords = keywords; }

        public ICollection<string> Keywords { get; }

        public class Builder : Java.Lang.Object
        {
            readonly List<string> keywords = new List<string>();

            public Builder AddKeyword(string keyword)
            {
                keywords.Add(keyword);
                return this;
            }

            public AdRequest Build() => new AdRequest(keywords.ToArray());
        }
    }

    public class AdSize : Java.Lang.Object
    {
        public static readonly AdSize Banner = new AdSize(320, 50), LargeBanner = new AdSize(320, 100),
            MediumRectangle = new AdSize(300, 250), FullBanner = new AdSize(468, 60),
            Leaderboard = new AdSize(728, 90), SmartBanner = new AdSize(-1, -2);

        public AdSize(int width, int height) { Width = width; Height = height; }

        public int Width { get; }
        public int Height { get; }
    }

    public abstract class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded() { }
    }

    /// <summary>A banner view: LoadAd serves the blank ad, which shows until the view is destroyed.</summary>
    public class AdView : Java.Lang.Object
    {
        public AdView(Context context) { }

        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }

        public void LoadAd(AdRequest request)
        {
            Phone.AdsShown++;
            AdListener?.OnAdLoaded();
        }

        public void Destroy() => AdListener = null;
    }

    /// <summary>A full-screen ad: LoadAd fetches the blank ad, Show puts it on screen once.</summary>
    public class InterstitialAd : Java.Lang.Object
    {
        public InterstitialAd(Context context) { }

        public string AdUnitId { get; set; }
        public bool IsLoaded { get; private set; }

        public void LoadAd(AdRequest request) => IsLoaded = true;

        public void Show()
        {
            if (!IsLoaded) return;
            IsLoaded = false;
            Phone.AdsShown++;
        }
    }
}
