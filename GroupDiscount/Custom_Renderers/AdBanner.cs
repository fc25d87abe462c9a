/*
 * Ad banner view that does no ad work itself: StopAd and StartAd only raise the stopAD and startAD
 * events, with StartAd wrapping its keywords in an AdArgs. A handler must therefore be attached to
 * each event before the matching method is called.
 */
using System;
using Xamarin.Forms;

namespace GroupDiscount.Custom_Renderers
{
    public class AdBanner : View
    {
        public enum Sizes
        {
            Standardbanner,
            LargeBanner,
            MediumRectangle,
            FullBanner,
            Leaderboard,
            SmartBannerPortrait
        }

        /// <summary>
        /// A plain property, not a bindable one, so changing it raises no property-changed
        /// notification.
        /// </summary>
        public Sizes Size { get; set; }
        public event EventHandler stopAD;
        public event EventHandler startAD;

        public AdBanner()
        {
            BackgroundColor = Color.Accent;
        }

        public void StopAd()
        {
            stopAD.Invoke(this, EventArgs.Empty);
        }

        public async System.Threading.Tasks.Task StartAd(string[] keywords)
        {
            AdArgs s = new AdArgs();
            s.keywords = keywords;
            startAD.Invoke(this, s);
        }
    }




    public class AdArgs : EventArgs
    {
        public string[] keywords { get; set; }
    }
}
