/*
 * Ad listeners that connect each screen's banner views to their load results. The shared base
 * class holds one AdView and an optional fallback action, and each subclass only picks, from its
 * activity, which banner to watch and whether to pass a fallback. The dashboard, pause and
 * meeting-mode bottom listeners pass their activity's LoadGoogleAdsTopBanner, so a failed bottom
 * ad leads to a top-banner request. The top-banner, message and gallery listeners pass none, so
 * their failures go no further than the base AdListener.
 */
using System;
using Android.Gms.Ads;
using Android.Views;

namespace PauseIt.GoogleAds
{
    /// <summary>
    /// Shows its banner once an ad loads; a bottom banner that fails asks for the top one.
    /// </summary>
    public abstract class BannerListener : AdListener
    {
        private readonly AdView _banner;
        private readonly Action _loadTopBanner;

        protected BannerListener(AdView banner, Action loadTopBanner = null)
        {
            _banner = banner;
            _loadTopBanner = loadTopBanner;
        }

        public override void OnAdLoaded()
        {
            base.OnAdLoaded();
            // Only a successful load changes visibility, and nothing here hides the banner again.
            _banner.Visibility = ViewStates.Visible;
        }

        public override void OnAdFailedToLoad(int errorCode)
        {
            base.OnAdFailedToLoad(errorCode);
            // With no fallback given, a failure leaves the banner's visibility as it was.
            _loadTopBanner?.Invoke();
        }
    }

    public class DashboardGoogleBottomBanner : BannerListener
    {
        public DashboardGoogleBottomBanner(MainPageActivity activity) : base(activity._googleBottomAds, activity.LoadGoogleAdsTopBanner)
        {
        }
    }

    public class DashboardGoogleTopBanner : BannerListener
    {
        public DashboardGoogleTopBanner(MainPageActivity activity) : base(activity._googleTopAds)
        {
        }
    }

    public class PauseItGoogleBottomBanner : BannerListener
    {
        public PauseItGoogleBottomBanner(PauseItActivity activity) : base(activity.GoogleBottomAds, activity.LoadGoogleAdsTopBanner)
        {
        }
    }

    public class PauseItGoogleTopBanner : BannerListener
    {
        public PauseItGoogleTopBanner(PauseItActivity activity) : base(activity.GoogleTopAds)
        {
        }
    }

    public class MeetingModeGoogleBottomBanner : BannerListener
    {
        public MeetingModeGoogleBottomBanner(MeetingModeActivity activity) : base(activity.GoogleBottomAds, activity.LoadGoogleAdsTopBanner)
        {
        }
    }

    public class MeetingModeGoogleTopBanner : BannerListener
    {
        public MeetingModeGoogleTopBanner(MeetingModeActivity activity) : base(activity.GoogleTopAds)
        {
        }
    }

    public class SendMessageBannerListener : BannerListener
    {
        public SendMessageBannerListener(SendMessageActivity activity) : base(activity.GoogleTopAds)
        {
        }
    }

    public class StatusGalleryBannerListener : BannerListener
    {
        public StatusGalleryBannerListener(StatusGallaryActivity activity) : base(activity.GoogleTopAds)
        {
        }
    }
}
