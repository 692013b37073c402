/*
 * Runs the app's home screen, where four buttons each open another screen, showing a loaded
 * interstitial ad first. A button tap disables that button, shows a progress overlay and hands the
 * work to DelayStart, which waits up to about ten seconds for the interstitial to load before
 * running it. When an ad is shown, InterstitialAdListener keeps the two callbacks passed to
 * ShowAds and runs them on the UI thread after the ad closes, so the next screen opens only then.
 * On creation the screen also queues the rate prompt and the share prompt, which both use
 * AppPreferences counters and wait five seconds off the UI thread. It also shows a forced update
 * dialog, either at once or when the NeedToForceChanged event fires later, and it drops that
 * handler in OnDestroy.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Plugin.CurrentActivity;
using Plugin.InAppBilling;
using PauseIt.GoogleAds;
using Process = Android.OS.Process;
using Uri = Android.Net.Uri;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace PauseIt
{
    /// <summary>
    /// SingleTop makes Android reuse this instance, rather than create another, when it is launched
    /// while already at the top of the stack.
    /// </summary>
    [Activity(Label = "@string/ApplicationName", ScreenOrientation = ScreenOrientation.Portrait,LaunchMode = LaunchMode.SingleTop)]
    public class MainPageActivity : BaseActivity
    {
        private Toolbar toolbar;
        private LinearLayout _pauseIt;
        private LinearLayout _meetingMode;
        private LinearLayout _sendMessageButton;
        private LinearLayout _viewStatusButton;

        public const int VpnRequestCode = 2;
        /// <summary>
        /// OnReviewAppPlaystoreResponse launches the store with this code, and OnActivityResult
        /// marks the app as rated whenever a result with this code comes back, whatever the result
        /// code is.
        /// </summary>
        public const int RateUsRequestCode = 3;

        protected InterstitialAd InterstitialAd;
        private const string InterstitialAddId = "ca-app-pub-0000000000000000/0000000000";
        /// <summary>
        /// AddTestDevices adds each entry to every ad request on this screen and in
        /// MeetingModeActivity; while the array is empty, requests carry no test devices.
        /// </summary>
        public static string[] TestDevices = new string[] { };
        /// <summary>
        /// Created in InitializeInterstitialAds; besides listening for ad events, it keeps the
        /// callbacks for the next ad close.
        /// </summary>
        private InterstitialAdListener _googleInterstitialAd;
        private RelativeLayout _progressbar;
        public const string WhatsApp = "whatsapp";
        public const string AppPackageName = WhatsApp;
               
        public AdView _googleBottomAds;
        public AdView _googleTopAds;
        /// <summary>
        /// Set when the update dialog is built, and nothing in this class resets it, so each
        /// instance shows that dialog at most once.
        /// </summary>
        private bool _dialogBoxOpen;
        /// <summary>
        /// Kept so OnDestroy can remove the same delegate from the shared FirebaseDBContext event.
        /// </summary>
        private EventHandler _needToForceChanged;
        public override int LayoutId
        {
            get { return Resource.Layout.main_page_home; }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Registers this activity with Plugin.CurrentActivity, which other plugins read to
            // find the activity in front.
            CrossCurrentActivity.Current.Activity = this;
            toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(false);

            _pauseIt = FindViewById<LinearLayout>(Resource.Id.pauseIt);
            _meetingMode = FindViewById<LinearLayout>(Resource.Id.meetingMode);
            _sendMessageButton = FindViewById<LinearLayout>(Resource.Id.sendMessageButton);
            _viewStatusButton = FindViewById<LinearLayout>(Resource.Id.viewStatusButton);
            _progressbar = FindViewById<RelativeLayout>(Resource.Id.progressbar);

            _pauseIt.Click += PauseIt_Click;
            _meetingMode.Click += MeetingMode_Click;
            _sendMessageButton.Click += SendMessageButton_Click;
            _viewStatusButton.Click += ViewStatusButton_Click;

            // Both prompts depend on AppOpenCount, so they can stack: at a count of 25 or 50, with
            // the app not yet rated, the rate prompt and the share prompt both appear after about
            // five seconds.
            ShowProceedToAppStorePrompt();
            ShareLinkConfirmation();
            OpenNotificationUrl();
            // When the flag is already set, the dialog is offered now; otherwise the handler waits
            // for a later change. GiveUpdateDailog checks the flag and the version again either
            // way.
            if (FirebaseDBContext.Current.NeedToForceUpdate)
            {
                GiveUpdateDailog();
            }
            else
            {
                FirebaseDBContext.Current.NeedToForceChanged += _needToForceChanged = (sender, args) =>
                {
                    GiveUpdateDailog();
                };
            }

            // StartAds creates _googleInterstitialAd, which OnResume and every button handler use,
            // so it has to run here in OnCreate.
            StartAds();
            // Hides the overlay after two seconds, whether or not any ad has loaded.
            Task.Run(async () =>
            {
                await Task.Delay(2000);
                RunOnUiThread(() =>
                {
                    _progressbar.Visibility = ViewStates.Gone;
                });
            });
        }

        /// <summary>
        /// Enabled works as a guard against repeat taps: the first tap disables the button, and
        /// further taps are ignored until OnStop enables it again. The other three buttons follow
        /// the same pattern.
        /// </summary>
        private void ViewStatusButton_Click(object sender, EventArgs e)
        {
            if (_viewStatusButton.Enabled)
            {
                _viewStatusButton.Enabled = false;
                DelayStart(() =>
                {
                    if (InterstitialAd.IsLoaded)
                    {
                        // The first callback runs when the ad closes and keeps the overlay up and
                        // the button disabled; the second then opens the screen.
                        _googleInterstitialAd.ShowAds(() =>
                        {
                            _progressbar.Visibility = ViewStates.Visible;
                            _viewStatusButton.Enabled = false;
                        }, () =>
                        {
                            StartActivity(typeof(StatusGallaryActivity));
                        });
                    }
                    else
                    {
                        StartActivity(typeof(StatusGallaryActivity));
                    }
                });
            }
        }

        /// <summary>
        /// Takes a "Url" extra from the launching intent, passes it through SplashActivity.GetUrl
        /// and opens the result with a view intent; a null or empty extra opens nothing.
        /// </summary>
        private void OpenNotificationUrl()
        {
            var url = Intent.GetStringExtra("Url");
            if (!string.IsNullOrEmpty(url))
            {
                url = SplashActivity.GetUrl(url);
                var webIntent = new Intent(Intent.ActionView, Uri.Parse(url));
                StartActivity(webIntent);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Asks for a fresh interstitial on every resume; RequestToLoad does nothing while an
            // ad is loaded or loading.
            _googleInterstitialAd.RequestToLoad();
        }

        public override void OnActionModeFinished(ActionMode mode)
        {
            base.OnActionModeFinished(mode);
        }

        /// <summary>
        /// Returning from an opened screen passes through here first, so all four buttons work
        /// again and no overlay is left showing.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            _meetingMode.Enabled = true;
            _pauseIt.Enabled = true;
            _sendMessageButton.Enabled = true;
            _viewStatusButton.Enabled = true;
            _progressbar.Visibility = ViewStates.Gone;
        }

        private void MeetingMode_Click(object sender, EventArgs e)
        {
            if (_meetingMode.Enabled)
            {
                _meetingMode.Enabled = false;
                DelayStart(() =>
                {
                    if (InterstitialAd.IsLoaded)
                    {
                        _googleInterstitialAd.ShowAds(() =>
                        {
                            _progressbar.Visibility = ViewStates.Visible;
                            _meetingMode.Enabled = false;
                        }, () =>
                        {
                            StartActivity(typeof(MeetingModeActivity));
                        });
                    }
                    else
                    {
                        StartActivity(typeof(MeetingModeActivity));
                    }
                });
            }
        }

        private void PauseIt_Click(object sender, EventArgs e)
        {
            if (_pauseIt.Enabled)
            {
                _pauseIt.Enabled = false;
                DelayStart(() =>
                {
                    if (InterstitialAd.IsLoaded)
                    {
                        _googleInterstitialAd.ShowAds(() =>
                        {
                            _progressbar.Visibility = ViewStates.Visible;
                            _pauseIt.Enabled = false;
                        }, () =>
                        {
                            StartActivity(typeof(PauseItActivity));
                        });
                    }
                    else
                    {
                        StartActivity(typeof(PauseItActivity));
                    }
                });
            }
        }

        /// <summary>
        /// Shows the overlay, then checks IsLoaded on the UI thread once a second for up to 10
        /// tries, and then runs the action on the UI thread and hides the overlay. For example, an
        /// ad that loads after 3.2 s is seen at the fourth check, so the action runs after about 4
        /// s; an ad that never loads delays the action about 10 s.
        /// </summary>
        private void DelayStart(Action action)
        {
            _progressbar.Visibility = ViewStates.Visible;
            Task.Run(async () =>
            {
                var icount = 0;
                var loaded = false;
                do
                {
                    await Task.Delay(1000);
                     RunOnUiThread(() =>
                    {
                        loaded = InterstitialAd.IsLoaded;
                    });
                    icount++;
                } while (!loaded && icount < 10);
                RunOnUiThread(() =>
               {
                   action();
                   _progressbar.Visibility = ViewStates.Gone;
               });
            });
        }

        private void SendMessageButton_Click(object sender, EventArgs e)
        {
            if (_sendMessageButton.Enabled)
            {
                _sendMessageButton.Enabled = false;
                DelayStart(() =>
                {
                    if (InterstitialAd.IsLoaded)
                    {
                        _googleInterstitialAd.ShowAds(() =>
                       {
                           _progressbar.Visibility = ViewStates.Visible;
                           _sendMessageButton.Enabled = false;
                       }, () =>
                       {
                            StartActivity(typeof(SendMessageActivity));
                        });
                    }
                    else
                    {
                        StartActivity(typeof(SendMessageActivity));
                    }
                });
            }
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Every result goes to the billing plugin so that its purchase flows can complete; the
            // rate check below is separate.
            InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);

            if (requestCode== RateUsRequestCode)
            {
                AppPreferences.Instance.AlreadyRated = true;
            }
        }
        /// <summary>
        /// Asks for confirmation; "Yes" finishes the activity and then kills the app's whole
        /// process, and "No" only dismisses the dialog.
        /// </summary>
        public override void OnBackPressed()
        {
            var alert = new AlertDialog.Builder(this, Resource.Style.AlertDialogTheme);
            alert.SetMessage("Are you sure want to close application?");
            alert.SetNegativeButton("No", (sender, args) => { });
            alert.SetPositiveButton("Yes", (sender, args) =>
            {
                Finish();
                OnDestroy();
                Process.KillProcess(Process.MyPid());
            });
            alert.Show();
        }

        /// <summary>
        /// Offers a share dialog on the 3rd, 25th and 50th value of AppOpenCount, five seconds
        /// after the screen starts.
        /// </summary>
        private async void ShareLinkConfirmation()
        {
            await Task.Run(async () =>
            {
                if (AppPreferences.Instance.AppOpenCount == 3 || AppPreferences.Instance.AppOpenCount == 25 ||
                    AppPreferences.Instance.AppOpenCount == 50)
                {
                    // This sleep runs on a pool thread, so the screen stays usable for the five
                    // seconds before the dialog appears.
                    Java.Lang.Thread.Sleep(5000);
                    RunOnUiThread(() =>
                    {
                        var alert = new AlertDialog.Builder(this, Resource.Style.AlertDialogTheme);
                        alert.SetTitle("If you love our app, then share with friends.");
                        // Index 0 is "Share Now"; "Close" only dismisses the dialog, which cannot
                        // be cancelled any other way.
                        alert.SetItems(new[] { "Share Now", "Close" },
                            (sender, e) =>
                            {
                                if (e.Which == 0)
                                    ShareButtonClick();
                            });
                        alert.SetCancelable(false);
                        alert.Create();
                        alert.Show();
                    });
                }
                // Clears the flag that ShowProceedToAppStorePrompt checks, so the rate prompt can
                // come back once AppOpenCount reaches 6 again.
                if (AppPreferences.Instance.RateUsCloseManually)
                    AppPreferences.Instance.RateUsCloseManually = false;
            });
        }

        /// <summary>
        /// Shares a plain-text store link built from this package name through a chooser; any
        /// exception is caught and ignored, and then no share sheet appears.
        /// </summary>
        private void ShareButtonClick()
        {
            try
            {
                ShareCompat.IntentBuilder.From(this)
                    .SetType("text/plain")
                    .SetChooserTitle("Share using")
                    .SetText("http://play.google.com/store/apps/details?id=" + this.PackageName)
                    .StartChooser();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shows the rate dialog after five seconds when the app is not rated, AppOpenCount is at
        /// least 6 and the prompt was not closed by hand. For example, with a count of 6 and both
        /// flags false, it appears.
        /// </summary>
        private async void ShowProceedToAppStorePrompt()
        {
            await Task.Run(async () =>
             {
                 if (!AppPreferences.Instance.AlreadyRated && AppPreferences.Instance.AppOpenCount >= 6
                 && !AppPreferences.Instance.RateUsCloseManually)
                 {
                     Java.Lang.Thread.Sleep(5000);
                     RunOnUiThread(() =>
                     {
                         var alert = new AlertDialog.Builder(this, Resource.Style.AlertDialogTheme);

                         alert.SetTitle("If you love our app, please take a moment to rate it with 5 star.");
                         alert.SetItems(new[] { "Rate us", "Remind me later", "Close" },
                             (sender, e) =>
                             {
                                 ActionRateUsPrompt(e.Which);
                             });
                         alert.SetCancelable(false);
                         alert.Create();
                         alert.Show();
                     });
                 }
             });
        }

        /// <summary>
        /// which is the index of the tapped item. Rate us marks the app rated and opens the store.
        /// Remind me later resets the count, so the prompt waits until the count reaches 6 again.
        /// Close resets the count and also sets RateUsCloseManually.
        /// </summary>
        private void ActionRateUsPrompt(int which)
        {
            switch (which)
            {
                case 0:
                    {
                        AppPreferences.Instance.AlreadyRated = true;
                        OnReviewAppPlaystoreResponse();
                        break;
                    }
                case 1:
                    {
                        AppPreferences.Instance.AppOpenCount = 0;
                        break;
                    }
                case 2:
                    {
                        AppPreferences.Instance.AppOpenCount = 0;
                        AppPreferences.Instance.RateUsCloseManually = true;
                        break;
                    }
            }
        }

        /// <summary>
        /// Tries the store app's URI first; if no activity can handle it, it opens the web store
        /// page instead. Both use RateUsRequestCode, so OnActivityResult marks the app rated. It
        /// always returns false.
        /// </summary>
        private bool OnReviewAppPlaystoreResponse()
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse("market://details?id=" + BaseContext.PackageName);
            Intent goToMarket = new Intent(Intent.ActionView, uri);
            // NoHistory keeps the store screen off the back stack, and NewDocument with
            // MultipleTask opens it in a task of its own.
            goToMarket.AddFlags(ActivityFlags.NoHistory | ActivityFlags.NewDocument |
            ActivityFlags.MultipleTask);
            try
            {
                StartActivityForResult(goToMarket, RateUsRequestCode);
            }
            catch (ActivityNotFoundException)
            {
                StartActivityForResult(
                    new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + BaseContext.PackageName)), RateUsRequestCode);
            }
            return false;
        }
        /// <summary>
        /// Shows the dialog only while a forced update is flagged, the installed VersionName
        /// differs from AppVersion, and this instance has not shown it yet. RunOnUiThread lets this
        /// method be called from the NeedToForceChanged handler as well as from OnCreate.
        /// </summary>
        public void GiveUpdateDailog()
        {
            if (FirebaseDBContext.Current.NeedToForceUpdate
                && PackageManager.GetPackageInfo(PackageName, 0).VersionName
                !=
                FirebaseDBContext.Current.AppVersion
                && !_dialogBoxOpen
                )
            {
                RunOnUiThread(() =>
                {
                    // Set inside the posted action, before the dialog is built, so a repeat call
                    // that runs after this point is rejected.
                    _dialogBoxOpen = true;
                    var alert = new AlertDialog.Builder(this, Resource.Style.AlertDialogTheme);
                    alert.SetMessage("Update the application to make it work.");
                    alert.SetPositiveButton("Download", (sender, args) =>
                    {
                        // A missing or blank NewAppUrl falls back to the store page for this
                        // package.
                        if (string.IsNullOrEmpty(FirebaseDBContext.Current.NewAppUrl) || string.IsNullOrWhiteSpace(FirebaseDBContext.Current.NewAppUrl))
                        {
                            // Request code 10 matches neither code that OnActivityResult checks,
                            // so only the billing handler sees that result.
                            StartActivityForResult(
                            new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + BaseContext.PackageName)), 10);
                        }
                        else
                        {
                            var url = SplashActivity.GetUrl(FirebaseDBContext.Current.NewAppUrl);
                            var webIntent = new Intent(Intent.ActionView, Uri.Parse(url));
                            StartActivity(webIntent);
                        }
                        // The dialog cannot be cancelled, so after either download path the screen
                        // closes and the user cannot keep using this version.
                        Finish();
                    });
                    alert.SetCancelable(false);
                    alert.Create();
                    alert.Show();
                });
            }
        }
        /// <summary>
        /// Both banners start hidden.
        /// </summary>
        private void InitializeAdView()
        {
            _googleBottomAds = FindViewById<AdView>(Resource.Id.googleBottomAds);
            _googleBottomAds.Visibility = ViewStates.Gone;
            _googleTopAds = FindViewById<AdView>(Resource.Id.googleTopAds);
            _googleTopAds.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Any exception is swallowed. A failure in InitializeAdView or the banner load stops the
        /// interstitial from being created. Only the bottom banner is requested here.
        /// </summary>
        public void StartAds()
        {
            try
            {
                InitializeAdView();
                LoadGoogleAdsBottomBanner();
                InitializeInterstitialAds();
            }
            catch (Exception) { }
        }

        readonly BuildVersionCodes _sdkInt = Build.VERSION.SdkInt;
        /// <summary>
        /// Builds the request on the UI thread, with the test devices, and gives the banner a
        /// DashboardGoogleBottomBanner listener that holds this activity.
        /// </summary>
        internal void LoadGoogleAdsBottomBanner()
        {
            try
            {
                RunOnUiThread(() =>
                {
                    var builder = new AdRequest.Builder();
                    builder = AddTestDevices(builder);
                    AdRequest adRequest = builder.Build();
                    _googleBottomAds.AdListener = new DashboardGoogleBottomBanner(this);
                    _googleBottomAds.LoadAd(adRequest);
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Same as the bottom banner, but for the top view with DashboardGoogleTopBanner; nothing
        /// in this class calls it.
        /// </summary>
        internal void LoadGoogleAdsTopBanner()
        {
            try
            {
                RunOnUiThread(() =>
                {
                    var builder = new AdRequest.Builder();
                    builder = AddTestDevices(builder);
                    AdRequest adRequest = builder.Build();
                    _googleTopAds.AdListener = new DashboardGoogleTopBanner(this);
                    _googleTopAds.LoadAd(adRequest);
                });
            }
            catch (Exception) { }
        }

        public void StopAds()
        {
            // The null checks matter if StartAds failed before the views were found.
            _googleTopAds?.Destroy();
            _googleBottomAds?.Destroy();
        }

        private void InitializeInterstitialAds()
        {
            _googleInterstitialAd = new InterstitialAdListener(this);
            InterstitialAd = new InterstitialAd(this)
            {
                AdUnitId = InterstitialAddId,
                AdListener = _googleInterstitialAd
            };
        }

        /// <summary>
        /// Retries a failed load only once, since _failToLoadCount counts failures and goes back to
        /// zero only after a success. For example, two failures in a row give a count of 2 and no
        /// automatic retry, although OnResume still asks for a load.
        /// </summary>
        private class InterstitialAdListener : AdListener
        {
            private readonly MainPageActivity _activity;
            private int _failToLoadCount;
            private Action AfterAdCloseEvent;
            private Action BeforeStartActivity;

            public InterstitialAdListener(MainPageActivity activity)
            {
                _activity = activity;
            }

            public override void OnAdLoaded()
            {
                base.OnAdLoaded();
                _failToLoadCount = 0;
            }

            public override void OnAdFailedToLoad(int errorCode)
            {
                base.OnAdFailedToLoad(errorCode);
                _failToLoadCount++;
                if (_failToLoadCount <= 1)
                    RequestToLoad();
            }

            /// <summary>
            /// Posts BeforeStartActivity and then AfterAdCloseEvent to the UI thread, in that
            /// order, so the overlay is showing before the next screen opens.
            /// </summary>
            public override async void OnAdClosed()
            {
                await Task.Run(() =>
                {
                    Task.Delay(10);
                    _activity.RunOnUiThread(() =>
                    {
                        BeforeStartActivity?.Invoke();
                    });
                    Task.Delay(10);
                    _activity.RunOnUiThread(() =>
                     {
                         AfterAdCloseEvent?.Invoke();
                     });
                });
            }

            /// <summary>
            /// Sends a new request only when no ad is loaded or loading, so repeated calls from
            /// OnResume and the retry path do not overlap.
            /// </summary>
            internal void RequestToLoad()
            {
                if (!_activity.InterstitialAd.IsLoaded && !_activity.InterstitialAd.IsLoading)
                {
                    var builder = new AdRequest.Builder();
                    builder = AddTestDevices(builder);
                    AdRequest adRequest = builder.Build();
                    _activity.InterstitialAd.LoadAd(adRequest);
                }
            }

            /// <summary>
            /// Each call replaces the stored callbacks. If no ad is loaded, they are stored but
            /// nothing is shown and neither runs, which is why every caller checks IsLoaded just
            /// before calling.
            /// </summary>
            internal void ShowAds(Action beforeStartActivity, Action afterAdCloseEvent)
            {
                BeforeStartActivity = beforeStartActivity;
                AfterAdCloseEvent = afterAdCloseEvent;
                if (_activity.InterstitialAd.IsLoaded)
                {
                    _activity.InterstitialAd.Show();
                }
            }
        }

        /// <summary>
        /// Static so that MeetingModeActivity builds its requests with the same test devices.
        /// </summary>
        internal static Android.Gms.Ads.AdRequest.Builder AddTestDevices(Android.Gms.Ads.AdRequest.Builder builder)
        {
            foreach (var item in TestDevices)
            {
                builder = builder.AddTestDevice(item);
            }
            return builder;
        }

        /// <summary>
        /// Frees both banners and removes the handler from the shared FirebaseDBContext event. When
        /// no handler was added, _needToForceChanged is null, and removing null has no effect.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            StopAds();
            FirebaseDBContext.Current.NeedToForceChanged -= _needToForceChanged;
        }
    }
}
