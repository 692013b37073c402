/*
 * Runs the meeting mode screen. Checking the switch asks for a duration in a 24-hour time picker,
 * then turns the mode on through the base class and starts a countdown on a pool thread. The
 * countdown updates the remaining time on the UI thread once a second and, when it reaches the
 * end, unchecks the switch and calls StopMeeting. Unchecking the switch by hand calls StopMeeting
 * directly. That method hides the timer text and lets the base handler act on the switch again.
 * _meetingRunning and _meetingCount are shared between the UI and the timer thread, and a change
 * to either makes a running countdown stop without ending the mode a second time. The screen also
 * loads a bottom banner ad.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.Net.Wifi;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using PauseIt.GoogleAds;

namespace PauseIt
{
    [Activity(Label = "@string/ApplicationName", ScreenOrientation = ScreenOrientation.Portrait)]
    public class MeetingModeActivity : VpnBaseActivity
    {
        private TextView _remainingTime;
        private TextView _meetingStopTime;
        /// <summary>
        /// True from a confirmed duration until StopMeeting; the countdown loop checks it every
        /// second.
        /// </summary>
        private bool _meetingRunning;
        /// <summary>
        /// Each StartTimer takes a new value, and OnDestroy also raises it, so a countdown whose
        /// captured value is no longer current stops.
        /// </summary>
        private int _meetingCount;
        public AdView GoogleBottomAds;
        public AdView GoogleTopAds;

        public override int LayoutId => Resource.Layout.setting_meeting_page_1;

        public override bool IsChatMode => false;

        public override string SwitchActiveText => "Meeting mode";

        public override string SwitchDeactiveText => "Meeting mode";

        public override string ModeName => "Meeting Mode";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            InitilizeComponants();
            InitilizeEvents();
            StartAds();
        }

        protected override void InitilizeComponants()
        {
            StateChangeButton = FindViewById<CheckBox>(Resource.Id.changeState);
            _remainingTime = FindViewById<TextView>(Resource.Id.remainingTime);
            _meetingStopTime = FindViewById<TextView>(Resource.Id.meetingStopTime);
        }

        /// <summary>
        /// A checked switch means the user is turning the mode on. The picker starts at 0:00, and
        /// that value is rejected. For example, 1:30 gives StartTimer 90 minutes.
        /// </summary>
        public override void StateChangeButtonOnClick()
        {
            try
            {
                if (StateChangeButton.Checked)
                {
                    var dialog = new TimePickerDialog(this, Resource.Style.AlertDialogTheme,
                        (o, args) =>
                        {
                            var picker = o as TimePicker;
                            if (picker == null || (picker.Hour == 0 && picker.Minute == 0))
                            {
                                Toast.MakeText(this, "Please enter meeting duration first.", ToastLength.Short).Show();
                                StateChangeButton.Checked = false;
                            }
                            else
                            {
                                _meetingRunning = true;
                                // The flag is set before the base handler and the timer start,
                                // because the timer loop needs it true from its first check.
                                base.StateChangeButtonOnClick();
                                StartTimer( (picker.Hour*60) + picker.Minute);
                            }
                        }, 0, 0, true);
                    dialog.SetCancelable(false);
                    dialog.SetTitle("Meeting Mode timer");
                    dialog.SetMessage("Please enter meeting duration.");
                    // Cancel unchecks the switch without calling the base handler, so the mode is
                    // never started.
                    dialog.SetButton((int) DialogButtonType.Negative, "Cancel",
                        (s, args) => { StateChangeButton.Checked = false; });
                    dialog.Show();
                }
                else
                {
                    // Unchecking the switch ends the countdown through the flag and hands the now
                    // unchecked switch to the base handler.
                    StopMeeting();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Counts down once a second for the duration in minutes. When the time runs out it
        /// unchecks the switch and stops the mode; StopMeeting, a newer meeting or leaving the
        /// screen ends the count first.
        /// </summary>
        private void StartTimer(int duration)
        {
            // Captures this countdown's number so the loop can tell when a newer meeting or
            // OnDestroy has replaced it.
            var meeting = ++_meetingCount;
            Task.Run(() =>
            {
                try
                {
                    // The loop runs while icount <= seconds. For example, 2 minutes gives 120
                    // seconds: the display goes from 00:02:00 to 00:00:00 at icount 120, and the
                    // loop ends at 121, after about 121 seconds.
                    var seconds = duration*60;
                    var interval = TimeSpan.FromMinutes(duration);
                    var icount = 0;
                    
                    // This equals now plus the duration and can fall on the next day. It is shown
                    // in 12-hour form with AM or PM.
                    var stopTime = DateTime.Now.Date.Add(DateTime.Now.TimeOfDay.Add(interval));

                    RunOnUiThread(()=> 
                    {
                    _meetingStopTime.Text = "Meeting mode deactivating at " + stopTime.ToString("hh:mm:ss tt");
                    _meetingStopTime.Visibility = ViewStates.Visible;
                });

                    do
                    {
                        UpdateRemainingTime(interval);
                        Thread.Sleep(1000);
                        interval = interval.Subtract(TimeSpan.FromSeconds(1));
                        icount++;
                    } while (icount <= seconds && _meetingRunning && meeting == _meetingCount);
                    // A manual stop clears the running flag, and a newer meeting or leaving the
                    // screen changes the count, so this runs only when the timer expires, which
                    // keeps the mode from being turned off twice.
                    if (StateChangeButton.Checked && _meetingRunning && meeting == _meetingCount)
                    {
                        RunOnUiThread(() =>
                        {
                            StateChangeButton.Checked = false;
                            StopMeeting();
                        });
                    }
                }
                catch (Exception _)
                {
                }
            });
        }

        /// <summary>
        /// Clearing the flag first makes a running countdown exit at its next check and skip its
        /// own stop.
        /// </summary>
        private void StopMeeting()
        {
            _meetingRunning = false;
            _remainingTime.Text = "";
            _meetingStopTime.Text = "";
            _remainingTime.Visibility = ViewStates.Gone;
            _meetingStopTime.Visibility = ViewStates.Gone;
            base.StateChangeButtonOnClick();
        }

        private void UpdateRemainingTime(TimeSpan time)
        {
            RunOnUiThread(() =>
            {
                // The picker allows at most 23:59, so the Days part is always zero and leaving it
                // out loses nothing.
                _remainingTime.Text = time.Hours.ToString("00") + ":" +time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
                _remainingTime.Visibility = ViewStates.Visible;
            });
        }

        /// <summary>
        /// Both banners start hidden; only the bottom one is requested in StartAds.
        /// </summary>
        private void InitializeAdView()
        {
            GoogleBottomAds = FindViewById<AdView>(Resource.Id.googleBottomAds);
            GoogleBottomAds.Visibility = ViewStates.Gone;
            GoogleTopAds = FindViewById<AdView>(Resource.Id.googleTopAds);
            GoogleTopAds.Visibility = ViewStates.Gone;
        }

        public void StartAds()
        {
            try
            {
                InitializeAdView();
                LoadGoogleAdsBottomBanner();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Uses MainPageActivity.AddTestDevices so both screens share one test device list, and
        /// gives the banner a MeetingModeGoogleBottomBanner listener that holds this activity.
        /// </summary>
        internal void LoadGoogleAdsBottomBanner()
        {
            try
            {
                RunOnUiThread(() =>
                {
                    var builder = new AdRequest.Builder();
                    builder = MainPageActivity.AddTestDevices(builder);
                    AdRequest adRequest = builder.Build();
                    GoogleBottomAds.AdListener = new MeetingModeGoogleBottomBanner(this);
                    GoogleBottomAds.LoadAd(adRequest);
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Loads the top banner in the same way with MeetingModeGoogleTopBanner; nothing in this
        /// class calls it.
        /// </summary>
        internal void LoadGoogleAdsTopBanner()
        {
            try
            {
                RunOnUiThread(() =>
                {
                    var builder = new AdRequest.Builder();
                    builder = MainPageActivity.AddTestDevices(builder);
                    AdRequest adRequest = builder.Build();
                    GoogleTopAds.AdListener = new MeetingModeGoogleTopBanner(this);
                    GoogleTopAds.LoadAd(adRequest);
                });
            }
            catch (Exception) { }
        }

        public void StopAds()
        {
            GoogleTopAds?.Destroy();
            GoogleBottomAds?.Destroy();
        }

        /// <summary>
        /// Raising _meetingCount makes a running countdown exit at its next check without touching
        /// the switch or the views of this destroyed screen.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            StopAds();
            _meetingCount++;
        }
    }
}
