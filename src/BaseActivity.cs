/*
 * Base class for the app's screens: subclasses name their layout through LayoutId, and OnCreate
 * applies it before the subclass looks up its own views. It also handles the shared options menu
 * (help, privacy policy, share), a store link on an optional header image, and the storage
 * permission request. Most outgoing intents are wrapped so that failures are silently ignored.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using PauseIt;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Android.Net;
using static Android.App.ActivityManager;

namespace PauseIt
{
    public abstract class BaseActivity : AppCompatActivity
    {
        private IMenu _menu = null;
        /// <summary>
        /// Must be a layout resource. It is passed to SetContentView before any subclass code after
        /// base.OnCreate runs.
        /// </summary>
        public abstract int LayoutId { get; }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(LayoutId);
            // Not every layout has this image, so the click handler is attached only when the view
            // exists.
            var imageView = FindViewById<ImageView>(Resource.Id.imageView);
            if (imageView != null)
            {
                imageView.Click += OpenProApp;
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.main_menu, menu);
            _menu = menu;
            return base.OnCreateOptionsMenu(menu);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.help_button)
            {
                HelpTextClick();
            }
            else if (item.ItemId == Resource.Id.policy_button)
            {
                PolicyTextClick();
            }
            else if (item.ItemId == Resource.Id.share_button)
            {
                ShareButtonClick();
            }
            // Returns true for every item, including unrecognised ids, so no menu selection
            // reaches the base implementation.
            return true;
        }

        private void HelpTextClick()
        {
            RunOnUiThread(() =>
            {
                StartActivity(typeof(HelpActivity));
            });
        }

        private void ShareButtonClick()
        {
            try
            {
                // Opens a chooser that shares plain text: a store link built from this app's own
                // package name. Any exception, such as no app to share with, is swallowed.
                ShareCompat.IntentBuilder.From(this)
                .SetType("text/plain")
                .SetChooserTitle("Share using")
                .SetText($"http://play.google.com/store/apps/details?id=" + PackageName)
                .StartChooser();
            }
            catch (Exception) { }
        }

        private void PolicyTextClick()
        {
            try
            {
                var uri = Android.Net.Uri.Parse($"http://policy-site.example/privacy-policy");
                StartActivity(new Intent(Intent.ActionView, uri));
            }
            catch (Exception) { }
        }

        private void OpenProApp(object sender, EventArgs e)
        {
            try
            {
                // Tries the store app's scheme first. If no activity handles it,
                // ActivityNotFoundException falls back to the same listing over http. Any other
                // failure is ignored.
                var uri = Android.Net.Uri.Parse($"market://details?id=com.brisalix.pro");
                var intent = new Intent(Intent.ActionView, uri);
                intent.AddFlags(ActivityFlags.NoHistory | ActivityFlags.NewDocument | ActivityFlags.MultipleTask);
                StartActivity(intent);
            }
            catch (ActivityNotFoundException ex)
            {
                StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse($"http://play.google.com/store/apps/details?id=com.brisalix.pro")));
            }
            catch (Exception)
            {
            }
        }

        protected void TryGetAllRequiredPermission()
        {
            // Read and write storage are requested together, but only the read permission is
            // checked. If read is granted, neither is asked for again.
            var permissions = new List<string>();
            if (!HaveStoragePermission())
            {
                permissions.Add(Android.Manifest.Permission.ReadExternalStorage);
                permissions.Add(Android.Manifest.Permission.WriteExternalStorage);
            }

            if (permissions.Any())
            {
                RunOnUiThread(() =>
                {
                    // The result comes back to OnRequestPermissionsResult tagged with
                    // RequestCode.StoragePermissionRequestCode.
                    ActivityCompat.RequestPermissions(this, permissions.ToArray(), RequestCode.StoragePermissionRequestCode);
                });
            }
        }

        protected bool HaveStoragePermission() =>
            PermissionChecker.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) == PermissionChecker.PermissionGranted;
    }
}
