/*
 * Base for screens whose checkbox switch starts LocalVPNService to cut connectivity and stops it
 * to give connectivity back; its toasts tell the user WhatsApp loses internet while other apps
 * keep it. InitilizeComponants must run before InitilizeEvents, so the switch is found before its
 * change handler is attached. Checking the switch shows a guidance dialog the first three times,
 * counted in AppPreferences, then goes through StopInternet. StopInternet saves the Wi-Fi and
 * mobile-data state as JSON in shared preferences and starts the VPN once the system grants VPN
 * consent. Unchecking, confirming Back, or refusing consent runs RestoreInternet. The class also
 * lists launchable installed apps for subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Support.V7.App;
using Android.Telephony;
using Android.Views;
using Android.Widget;
using Java.Lang.Reflect;
using Newtonsoft.Json;
using PauseIt.Models;
using Boolean = Java.Lang.Boolean;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace PauseIt
{
    public abstract class VpnBaseActivity : BaseActivity
    {
        /// <summary>
        /// The preferences file name and the single key under which the saved InternetState JSON is
        /// kept.
        /// </summary>
        const string MyPreference = "InternetState";
        const string MyPreferenceKey = "InternetStateKey";

        /// <summary>
        /// Set by ActivateVpn and cleared by StopVpn; whether it is null tells StopVpn if there is
        /// a bound, started service to undo.
        /// </summary>
        private Intent _service;
        private IServiceConnection _connection;

        public CheckBox StateChangeButton;

        public abstract bool IsChatMode { get; }

        public abstract string SwitchActiveText { get; }
        public abstract string SwitchDeactiveText { get; }
        public abstract string ModeName { get; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// VpnRequestCode is the VPN consent request from StartVpn. A refusal unchecks the switch,
        /// and that unchecking runs RestoreInternet through the change handler.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // StartVpn also calls this method directly with Ok when no consent dialog is needed,
            // so ActivateVpn runs either way.
            if (requestCode == MainPageActivity.VpnRequestCode)
            {
                if (resultCode == Result.Ok)
                {
                    ActivateVpn();
                }
                else
                {
                    StateChangeButton.Checked = false;
                }
            }
        }

        public override void OnBackPressed()
        {
            // While the mode is on, Back asks first. "No" keeps the screen and the mode. When the
            // switch is off, Back works at once.
            if (StateChangeButton.Checked)
            {
                var builder = new AlertDialog.Builder(this, Resource.Style.AlertDialogTheme);
                builder.SetMessage("Deactivate the " + ModeName + " mode?");
                builder.SetNegativeButton("No", (object sender, DialogClickEventArgs args) => { });
                builder.SetPositiveButton("Yes", (object sender, DialogClickEventArgs args) =>
                {
                    // The base Back handling runs before the restore, both inside the "Yes"
                    // callback.
                    base.OnBackPressed();
                    RestoreInternet();
                });
                builder.Show();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        #region Activate and Deactivate internet
        /// <summary>
        /// The second toast comes after a fixed 3 second sleep on a pool thread and is posted back
        /// to the UI thread.
        /// </summary>
        protected virtual void ActivateVpn()
        {
            Toast.MakeText(this, "App activating,\nThis might take a while!", ToastLength.Long).Show();
            _service = new Intent(this, typeof(LocalVPNService));
            _connection = new ServiceConnection();
            // default(Bind) is the zero flag value, so the bind itself does not create the
            // service; StartService on the next line starts it.
            BindService(_service, _connection, default(Bind));
            StartService(_service);

            Task.Run(() =>
            {
                Thread.Sleep(3000);
                RunOnUiThread(() =>
                {
                    Toast.MakeText(this, "Whatsapp will not have internet but you can still use internet in other apps.", ToastLength.Short).Show();
                });
            });
        }

        /// <summary>
        /// _service is null until ActivateVpn ran and again once stopped, so restoring then is a
        /// no-op.
        /// </summary>
        private void StopVpn()
        {
            // The service is unbound before it is stopped, and _service is nulled so that a second
            // call does nothing.
            if (_service != null)
            {
                UnbindService(_connection);
                StopService(_service);
                _service = null;
                Toast.MakeText(this, "App deactivating,\nThis might take a while!", ToastLength.Long).Show();
                Task.Run(() =>
                {
                    Java.Lang.Thread.Sleep(6000);
                });
            }
        }
        #endregion

        /// <summary>
        /// Queries every activity with the MAIN action and the LAUNCHER category, so an app with
        /// several launcher activities appears once per activity. Entries whose label equals this
        /// app's name are skipped, and so is any entry whose icon or label lookup throws. The
        /// result is sorted by label.
        /// </summary>
        protected List<ApplicationItem> GetInstalledPackages()
        {
            var mainIntent = new Intent(Intent.ActionMain, null);
            mainIntent.AddCategory(Intent.CategoryLauncher);

            var packages = PackageManager.QueryIntentActivities(mainIntent, 0).ToList();
            var applications = new List<ApplicationItem>();

            var thisApp = Resources.GetString(Resource.String.ApplicationName);
            foreach (var packageInfo in packages)
            {
                try
                {
                    var icon = PackageManager.GetApplicationIcon(packageInfo.ActivityInfo.PackageName);
                    if (icon != null)
                    {
                        var appName = PackageManager.GetApplicationLabel(packageInfo.ActivityInfo.ApplicationInfo);
                        if (appName != thisApp)
                        {
                            applications.Add(new ApplicationItem
                            {
                                AppIcon = icon,
                                AppName = appName,
                                TaskAffinity = packageInfo.ActivityInfo.TaskAffinity,
                                PackageName = packageInfo.ActivityInfo.PackageName,
                            });
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return applications.OrderBy(j => j.AppName).ToList();
        }

        protected virtual void InitilizeComponants()
        {
            StateChangeButton = FindViewById<CheckBox>(Resource.Id.stateChangeButton);
        }

        protected virtual void InitilizeEvents()
        {
            // Any change of the checked state, whether by the user or from code such as
            // OnActivityResult, goes through StateChangeButtonOnClick.
            StateChangeButton.CheckedChange += StateChangeButtonOnCheckedChange;
        }

        private void StateChangeButtonOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            StateChangeButtonOnClick();
        }

        /// <summary>
        /// Runs inside RunOnUiThread, and every exception is swallowed. On a check, HelpPopupCount
        /// values 0, 1 and 2 show the guidance dialog, where the VPN starts only after OK; from the
        /// fourth check on it starts at once. The count goes up when the dialog is shown, not when
        /// OK is pressed. On an uncheck, the label goes back to SwitchActiveText and the internet
        /// is restored.
        /// </summary>
        public virtual void StateChangeButtonOnClick()
        {
            try
            {
                RunOnUiThread(() =>
                {
                    if (StateChangeButton.Checked)
                    {
                        if (AppPreferences.Instance.HelpPopupCount < 3)
                        {
                            OpenGuidanceDialog();
                            AppPreferences.Instance.HelpPopupCount += 1;
                        }
                        else
                        {
                            StopInternetWithStateChangeButton();
                        }
                    }
                    else
                    {
                        StateChangeButton.Text = SwitchActiveText;
                        RestoreInternet();
                    }
                });
            }
            catch (Exception ex)
            {

            }
        }

        private void OpenGuidanceDialog()
        {
            var builder = new AlertDialog.Builder(this, Resource.Style.AlertDialogTheme);
            builder.SetMessage("\"Pause it\" stops whatsapp when whatsapp is not running in the background. Make sure to remove whatsapp from background running applications before activating \"Pause it\".");
            builder.SetPositiveButton("OK", (object sender, DialogClickEventArgs e) =>
            {
                StopInternetWithStateChangeButton();
            });
            // The dialog cannot be cancelled, so OK is the only way out, and it always goes on to
            // StopInternetWithStateChangeButton.
            builder.SetCancelable(false);
            builder.Create();
            builder.Show();
        }

        private void StopInternetWithStateChangeButton()
        {
            StateChangeButton.Text = SwitchDeactiveText;
            StopInternet();
        }

        /// <summary>
        /// The Wi-Fi and mobile-data states are captured before the VPN start is requested, then
        /// saved, and the new JSON overwrites any earlier snapshot. Saving happens as soon as
        /// StartVpn returns, which can be before the consent dialog is answered.
        /// </summary>
        public void StopInternet()
        {
            var wifiManager = (WifiManager)GetSystemService(WifiService);
            var state = new InternetState
            {
                WifiEnabled = wifiManager.IsWifiEnabled,
                MobileDataEnabled = GetMobileDataEnabled()
            };
            TurnOnDataConnection(Boolean.False, this);
            SavePreferences(state);
        }

        private bool GetMobileDataEnabled()
        {
            // Java exceptions map to false; GetMobileDataState already catches .NET exceptions
            // itself.
            try
            {
                return GetMobileDataState();
            }
            catch (Java.Lang.Exception ex)
            {
                ex.PrintStackTrace();
                return false;
            }
        }

        public bool GetMobileDataState()
        {
            try
            {
                var telephonyService = (TelephonyManager)GetSystemService(TelephonyService);
                // Reflection on the manager's runtime class. GetDeclaredMethod sees only methods
                // declared on that exact class, and any failure falls through to false.
                var getMobileDataEnabledMethod = telephonyService.Class.GetDeclaredMethod("getDataEnabled");
                if (null != getMobileDataEnabledMethod)
                {
                    // The invoke result is a Java Boolean, which is unboxed with BooleanValue.
                    var mobileDataEnabled = (Boolean)getMobileDataEnabledMethod.Invoke(telephonyService);
                    return mobileDataEnabled.BooleanValue();
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        public void RestoreInternet()
        {
            // Reading the snapshot also removes it from preferences; after that the service is
            // stopped.
            GetPreferences();
            TurnOnDataConnection(Boolean.True, this);
        }

        private void TurnOnDataConnection(Boolean on, Context context)
        {
            try
            {
                // True stops the VPN and False starts it; exceptions from either path are
                // swallowed.
                if (on == Boolean.True)
                {
                    StopVpn();
                }
                else
                {
                    StartVpn();
                }
            }
            catch (Exception e)
            {

            }
        }

        private void StartVpn()
        {
            // VpnService.Prepare returns an intent while the user's consent is still needed and
            // null once it has been granted.
            var intent = VpnService.Prepare(this);
            if (intent != null)
            {
                StartActivityForResult(intent, MainPageActivity.VpnRequestCode);
                return;
            }
            // Consent already exists, so the result handler is called directly, as if the user had
            // accepted.
            OnActivityResult(MainPageActivity.VpnRequestCode, Result.Ok, null);
        }

        private InternetState GetPreferences()
        {
            // Reading then removing the key means each saved snapshot is consumed once.
            var sharedPreferences = GetSharedPreferences(MyPreference, FileCreationMode.Private);
            var data = JsonHelper.JsonDeserialize<InternetState>(sharedPreferences.GetString(MyPreferenceKey, null));
            if (sharedPreferences.Contains(MyPreferenceKey))
            {
                var editor = sharedPreferences.Edit();
                editor.Remove(MyPreferenceKey);
                editor.Commit();
            }
            return data;
        }

        private void SavePreferences(InternetState data)
        {
            var editor = GetSharedPreferences(MyPreference, FileCreationMode.Private).Edit();
            editor.PutString(MyPreferenceKey, JsonHelper.JsonSerializer(data));
            // Commit writes synchronously and replaces the previous value under the same key.
            editor.Commit();
        }
    }
}
