/*
 * A portrait screen for the "Pause It" mode that adds a list of installed, launchable apps to the
 * VPN switch behaviour it inherits from VpnBaseActivity, and opens whichever app is tapped.
 * OnCreate runs the base setup, then InitilizeComponants, which builds the adapter from
 * GetInstalledPackages and hides the list, then InitilizeEvents to hook taps, then StartAds. The
 * list and its guide label are shown only while the switch is checked, following
 * StateChangeButtonOnClick. A bottom banner ad is requested at start, and both banner views are
 * destroyed with the activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using Java.Lang.Reflect;
using Newtonsoft.Json;
using PauseIt.GoogleAds;
using PauseIt.Models;
using Boolean = Java.Lang.Boolean;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace PauseIt
{
    [Activity(Label = "@string/ApplicationName", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PauseItActivity : VpnBaseActivity
    {
        private AppListAdapter _adapter;
        private ListView _appList;
        private TextView _appGuideLabel;

        public AdView GoogleBottomAds;
        public AdView GoogleTopAds;

        public override int LayoutId => Resource.Layout.activity_pause_it_main;

        public override bool IsChatMode => true;
        public override string SwitchActiveText => "Activate App";
        public override string SwitchDeactiveText => "Deactivate App";
        public override string ModeName => "Pause It";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Components must be found before events are attached, because InitilizeEvents
            // subscribes to _appList and, in the base, to StateChangeButton.
            InitilizeComponants();
            InitilizeEvents();
            StartAds();
        }

        #region Activate and Deactivate internet

        protected override void ActivateVpn()
        {
            base.ActivateVpn();
        }

        #endregion

        #region Initilize Activity

        protected override void InitilizeComponants()
        {
            // The base call comes first so StateChangeButton is looked up before this class adds
            // its own views.
            base.InitilizeComponants();
            _adapter = new AppListAdapter(this, GetInstalledPackages());
            _appList = FindViewById<ListView>(Resource.Id.appList);
            _appGuideLabel = FindViewById<TextView>(Resource.Id.appGuideLabel);
            // Both views start hidden and stay hidden until StateChangeButtonOnClick sees a
            // checked switch.
            _appList.Visibility = _appGuideLabel.Visibility = ViewStates.Gone;
            _appList.Adapter = _adapter;
        }

        protected override void InitilizeEvents()
        {
            base.InitilizeEvents();
            _appList.ItemClick += AppListOnItemClick;
        }
        #endregion

        private void AppListOnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // e.Position indexes the same adapter the list shows; LaunchApp ignores a null item.
            LaunchApp(_adapter[e.Position]);
        }

        /// <summary>
        /// GetLaunchIntentForPackage returns null when a package has no launcher activity, and
        /// then nothing is started.
        /// </summary>
        private void LaunchApp(ApplicationItem app)
        {
            if (app != null)
            {
                var launchIntentForPackage = PackageManager.GetLaunchIntentForPackage(app.PackageName);
                if (launchIntentForPackage != null)
                {
                    StartActivity(launchIntentForPackage);
                }
            }
        }

        /// <summary>
        /// The base logic runs first: the guidance dialog or VPN start when checked, the restore
        /// when unchecked. Visibility then follows the checkbox, so checked shows the list and the
        /// label and unchecked hides both.
        /// </summary>
        public override void StateChangeButtonOnClick()
        {
            base.StateChangeButtonOnClick();
            _appList.Visibility = _appGuideLabel.Visibility = StateChangeButton.Checked ? ViewStates.Visible : ViewStates.Gone;
        }

        #region GoogleAds

        /// <summary>
        /// Only the views are looked up here, and both start Gone; loading is done separately by
        /// the LoadGoogleAds methods.
        /// </summary>
        private void InitializeAdView()
        {
            GoogleBottomAds = FindViewById<AdView>(Resource.Id.GoogleBottomAds);
            GoogleBottomAds.Visibility = ViewStates.Gone;

            GoogleTopAds = FindViewById<AdView>(Resource.Id.GoogleTopAds);
            GoogleTopAds.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Only the bottom banner is requested at start. Any exception from a missing view or from
        /// ad setup is swallowed so the screen still opens.
        /// </summary>
        public void StartAds()
        {
            try
            {
                InitializeAdView();
                LoadGoogleAdsBottomBanner();
            }
            catch (Exception er)
            {
            }
        }

        internal void LoadGoogleAdsBottomBanner()
        {
            try
            {
                RunOnUiThread(() =>
                {
                    // The request goes through MainPageActivity.AddTestDevices before Build, and
                    // the build and load happen inside the UI-thread callback.
                    var adRequest = MainPageActivity
                        .AddTestDevices(new AdRequest.Builder())
                        .Build();

                    // A new listener is attached on every load and is given this activity.
                    GoogleBottomAds.AdListener = new PauseItGoogleBottomBanner(this);
                    GoogleBottomAds.LoadAd(adRequest);
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same as the bottom loader, but for the top view with PauseItGoogleTopBanner; it is not
        /// called from within this class.
        /// </summary>
        internal void LoadGoogleAdsTopBanner()
        {
            try
            {
                RunOnUiThread(() =>
                {
                    var adRequest = MainPageActivity
                        .AddTestDevices(new AdRequest.Builder())
                        .Build();

                    GoogleTopAds.AdListener = new PauseItGoogleTopBanner(this);
                    GoogleTopAds.LoadAd(adRequest);
                });
            }
            catch (Exception)
            {
            }
        }

        public void StopAds()
        {
            // The null-conditional calls let this run even when StartAds failed before the views
            // were found.
            GoogleTopAds?.Destroy();
            GoogleBottomAds?.Destroy();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Ads are destroyed after the base teardown has run.
            StopAds();
        }
        #endregion
    }
}
