/*
 * Lets the user pick a country dialing code and type a number and a message, then opens a WhatsApp
 * send link through a view intent that is limited to the com.whatsapp package. GetCountryCodes
 * reads the codes from a JSON asset. SetCountryCodes binds them to the spinner and preselects the
 * entry that matches the SIM's country ISO. SendMessage_Click joins the selected dial code, the
 * trimmed number and the URL-encoded message into the link. A top banner ad is loaded on create
 * and destroyed on destroy.
 */
using Android.App;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Text;
using Android.Views;
using Android.Widget;
using Console = System.Console;
using Newtonsoft.Json;
using PauseIt.Models;
using Android.Runtime;
using Android.Gms.Ads;
using PauseIt.GoogleAds;
using Java.Net;
using Uri = Android.Net.Uri;

namespace PauseIt
{
    [Activity(Label = "Send Message", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleInstance)]
    public class SendMessageActivity : BaseActivity
    {
        private Button _sendMessageButton;
        private EditText _message;
        private EditText _number;

        private Spinner _countryCode;
        private CountryCodeAdapter _countryCodeAdapter;

        public AdView GoogleTopAds;

        public override int LayoutId => Resource.Layout.activity_send_message;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _sendMessageButton = FindViewById<Button>(Resource.Id.sendButton);
            _message = FindViewById<EditText>(Resource.Id.message);
            _number = FindViewById<EditText>(Resource.Id.number);
            _countryCode = FindViewById<Spinner>(Resource.Id.countrycode);

            // The handler reads _countryCodeAdapter, which SetCountryCodes sets in its UI-thread
            // callback.
            _sendMessageButton.Click += SendMessage_Click;

            SetCountryCodes();
            StartAds();
        }

        private async Task SetCountryCodes()
        {
            // The asset is read synchronously before the UI post; only the adapter binding and the
            // selection run inside RunOnUiThread.
            var countryCodes = GetCountryCodes();
            RunOnUiThread(() =>
            {
                _countryCodeAdapter = new CountryCodeAdapter(this, countryCodes);
                _countryCode.Adapter = _countryCodeAdapter;

                var mTelephonyManager = (TelephonyManager)GetSystemService(TelephonyService);
                var currentCountry = mTelephonyManager.SimCountryIso;
                // The match ignores case by lowering both sides, so a SIM ISO of "in" matches an
                // entry whose code is "IN". An empty ISO, as with no SIM, or one with no match
                // leaves the spinner on its default position. The Any check means FindIndex never
                // yields -1 here.
                if (!string.IsNullOrEmpty(currentCountry) && _countryCodeAdapter.CountryCodes.Any(k => k.code.ToLower() == currentCountry.ToLower()))
                {
                    _countryCode.SetSelection(_countryCodeAdapter.CountryCodes.FindIndex(i => i.code.ToLower() == currentCountry.ToLower()));
                }
            });
        }

        private List<CountryCode> GetCountryCodes()
        {
            // The whole asset is read as UTF-8 text, and the using blocks dispose the reader and
            // the stream before the deserialized list is returned.
            using (var stream = Assets.Open("isd_country_code.json"))
            {
                var json = string.Empty;
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    json = reader.ReadToEnd();
                }

                return JsonHelper.JsonDeserialize<List<CountryCode>>(json);
            }
        }

        /// <summary>
        /// The link joins the dial code and the number with nothing between them. The number is
        /// only trimmed at the ends, so inner spaces stay. URLEncoder uses form encoding, so a
        /// message of "hi there" becomes "hi+there".
        /// </summary>
        private void SendMessage_Click(object sender, EventArgs e)
        {
            var intent = new Intent(Intent.ActionView);
            try
            {
                var currentCountryCode = _countryCodeAdapter[_countryCode.SelectedItemPosition];
                var url = "https://api.whatsapp.com/send?phone=" + currentCountryCode.dial_code +
                          _number.Text.Trim() + "&text=" +
                          URLEncoder.Encode(_message.Text, "UTF-8");
                intent.SetPackage("com.whatsapp");
                intent.SetData(Uri.Parse(url));

                // ResolveActivity returns null when no activity in the com.whatsapp package
                // handles the link, and then nothing happens. Any exception, for example from
                // reading the selection, is swallowed so that a tap never crashes the screen.
                if (intent.ResolveActivity(PackageManager) != null)
                {
                    StartActivity(intent);
                }
            }
            catch (Exception)
            {
            }
        }

        #region GoogleAds

        private void InitializeAdView()
        {
            GoogleTopAds = FindViewById<AdView>(Resource.Id.GoogleTopAds);
            GoogleTopAds.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Exceptions from finding the view or requesting the ad are swallowed, so a failure leaves
        /// the screen without an ad.
        /// </summary>
        public void StartAds()
        {
            try
            {
                InitializeAdView();
                LoadGoogleAdsTopBanner();
            }
            catch (Exception er)
            {
            }
        }

        internal void LoadGoogleAdsTopBanner()
        {
            try
            {
                RunOnUiThread(() =>
                {
                    // The request passes through MainPageActivity.AddTestDevices, and
                    // SendMessageBannerListener is given this activity.
                    var adRequest = MainPageActivity
                        .AddTestDevices(new AdRequest.Builder())
                        .Build();
                    GoogleTopAds.AdListener = new SendMessageBannerListener(this);
                    GoogleTopAds.LoadAd(adRequest);
                });
            }
            catch (Exception)
            {
            }
        }

        public void StopAds()
        {
            // The null-conditional call covers the case where StartAds failed before the view was
            // found.
            GoogleTopAds?.Destroy();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            StopAds();
        }
        #endregion
    }

}
