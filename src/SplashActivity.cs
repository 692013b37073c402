using Android.App;
using Android.Content;
using Android.OS;

namespace PauseIt
{
    /// <summary>
    /// The launcher: counts the open, makes the notification channel and hands the notification's
    /// Url on to the main page.
    /// </summary>
    [Activity(Label = "@string/ApplicationName", Theme = "@style/MyMaterialTheme", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            AppPreferences.CreateInstance(ApplicationContext);
            AppPreferences.Instance.AppOpenCount += 1;
            ApplicationStart.Current.CreateNotificationChannel();

            var intent = new Intent(this, typeof(MainPageActivity));
            intent.PutExtra("Url", Intent.GetStringExtra("Url"));
            StartActivity(intent);
            Finish();
        }

        /// <summary>
        /// An address without a scheme gets http://, so "example.org" opens http://example.org.
        /// </summary>
        public static string GetUrl(string url)
        {
            return url.Contains("://") ? url : "http://" + url;
        }
    }
}
