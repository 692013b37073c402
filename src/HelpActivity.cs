/*
 * Portrait-only help screen that shows fixed, HTML-formatted step-by-step instructions.
 * GetHelpText builds the markup and FromHtml turns it into styled text for the single TextView.
 * The conversion picks an API level-specific overload.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace PauseIt
{
    [Activity(Label = "Help", ScreenOrientation = ScreenOrientation.Portrait)]
    public class HelpActivity : FragmentActivity
    {
        public const string AppPackageName = "WhatsApp";
        private TextView _helpText;
        private TextView _youtubeLink;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.help_layout);
            _helpText = FindViewById<TextView>(Resource.Id.help_text);
            // Spannable buffer type keeps the styling spans that come from the HTML.
            _helpText.SetText(GetHelpText(), TextView.BufferType.Spannable);
        }

        private void YoutubeLinkOnClick(object sender, System.EventArgs eventArgs)
        {
        }

        private ISpanned GetHelpText()
        {
            var youtube = Resources.GetString(Resource.String.youtube_link);
            var helpText = $"<big><b>Step1:</b> Remove whatsapp from background running applications. Make sure whatsapp is not running in the background.<br><br>";
            helpText += $"<b>Step2:</b> Activate “Pause it”.<br>";
            helpText += $"<b></b> Now Whatsapp will not have internet. Enjoy the other apps without distraction.<br><br>";
            // The markup uses big, b and br tags, which Html.FromHtml turns into styled spans.
            return FromHtml(helpText);
        }

        private ISpanned FromHtml(string data)
        {
            // Up to Android M the one-argument overload is used. From N onward the overload that
            // takes flags is used, with compact mode, which separates block elements by single
            // newlines.
            if (Build.VERSION.SdkInt <= BuildVersionCodes.M)
            {
                return Html.FromHtml(data);
            }
            else
            {
               return Html.FromHtml(data, FromHtmlOptions.ModeCompact);
            }
        }

        private ISpanned GetLinkText()
        {
            var href = $"<a href=\"http://www.google.com\"><big>You can also see a demo on youtube by clicking here<br></big></a>";
            return FromHtml(href);
        }
    }
}
