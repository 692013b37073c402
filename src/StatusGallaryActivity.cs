/*
 * Shows WhatsApp status media found on shared storage as a grid of thumbnails, newest first, and
 * opens a tapped item in VideoPlayerActivity. OnCreate asks for permissions and reads the media at
 * once only if storage access is already held; otherwise the permission result triggers the read.
 * ReadImages runs GetStatusImages on a worker thread. That method gathers paths from two candidate
 * ".Statuses" folders, then GetThumbnails makes one bitmap per file and overlays a play icon on
 * video frames. The result is kept in the static StatusImages list and handed to a
 * StatusImageAdapter. A top banner ad is loaded on create and destroyed on destroy.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PauseIt.GoogleAds;
using PauseIt.Models;
using Array = System.Array;
using File = System.IO.File;
using Path = System.IO.Path;
using Uri = Android.Net.Uri;

namespace PauseIt
{
    [Activity(Label = "Gallary", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleInstance)]
    public class StatusGallaryActivity : BaseActivity
    {
        private GridView _imageGridView;
        private StatusImageAdapter _adapter;
        private RelativeLayout _progressbar;

        public override int LayoutId => Resource.Layout.activity_status_gallery;

        /// <summary>
        /// Static, so the last loaded list outlives this activity instance; each ReadImages call
        /// replaces it.
        /// </summary>
        internal static List<StatusImageData> StatusImages;
        public AdView GoogleTopAds;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            _imageGridView = FindViewById<GridView>(Resource.Id.gridView);
            _progressbar = FindViewById<RelativeLayout>(Resource.Id.Progressbar);
            _progressbar.Visibility = ViewStates.Gone;
            // Images load now only if permission is already granted; otherwise the permission
            // request reloads them once answered.
            TryGetAllRequiredPermission();
            if (HaveStoragePermission())
            {
                ReadImages();
            }

            _imageGridView.ItemClick += (sender, args) =>
            {
                // The position indexes _adapter.Files, and an adapter exists only after a
                // successful read, so before that the grid has nothing to tap.
                OpenFile(args.Position);
            };

            StartAds();
        }

        /// <summary>
        /// async void: an exception inside is told in a toast and the finally block always hides
        /// the progress bar.
        /// </summary>
        private async void ReadImages()
        {
            // The progress view is shown on the UI thread before the work moves to a pool thread.
            _progressbar.Visibility = ViewStates.Visible;
            await Task.Run(async () =>
            {
                try
                {
                    // File I/O and bitmap decoding stay off the UI thread; views are touched only
                    // inside RunOnUiThread.
                    StatusImages = GetStatusImages(this);
                    RunOnUiThread(() =>
                    {
                        _progressbar.Visibility = ViewStates.Gone;
                        _adapter = new StatusImageAdapter(this, StatusImages);
                        _imageGridView.Adapter = _adapter;
                    });
                }
                catch (Exception)
                {
                    RunOnUiThread(() =>
                    {
                        Toast.MakeText(this, "Statuses could not be read", ToastLength.Short).Show();
                    });
                }
                finally
                {
                    // The finally block hides the bar on both success and failure; on success it
                    // was already hidden, so the second hide changes nothing.
                    RunOnUiThread(() =>
                    {
                        _progressbar.Visibility = ViewStates.Gone;
                    });
                }
            });
        }

        /// <summary>
        /// Each folder lookup has its own try, so a missing or unreadable folder adds no paths from
        /// that location without stopping the other lookup. The two lists are simply concatenated,
        /// so a file reached by both roots appears twice.
        /// </summary>
        public static List<StatusImageData> GetStatusImages(Context context)
        {
            var files = new List<string>();
            {
                try
                {
                    var statusPath = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath,
                        "WhatsApp/Media/.Statuses");
                    files.AddRange(Directory.GetFiles(statusPath));
                }
                catch (Exception) { }
                try
                {
                    // Replace leaves the path unchanged when it does not contain that segment.
                    var userDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal).Replace("com.whatsoff/files", "");
                    var statusPath = Path.Combine(
                        userDir,
                        "WhatsApp/Media/.Statuses");
                    files.AddRange(Directory.GetFiles(statusPath));
                }
                catch (Exception) { }

                // Any path that contains ".nomedia" anywhere is dropped, not only the marker file
                // itself.
                files.RemoveAll(i => i.Contains(".nomedia"));
            }
            return GetThumbnails(context.Resources, files);
        }

        /// <summary>
        /// Every path becomes one entry, even when decoding fails. An image whose decode throws
        /// keeps a null Thumbnail. The list is returned sorted by file creation time, newest first.
        /// </summary>
        private static List<StatusImageData> GetThumbnails(Android.Content.Res.Resources resources, List<string> files)
        {
            var images = new List<StatusImageData>();
            // The play icon is decoded once and reused for every video overlay.
            var videoIcon = BitmapFactory.DecodeResource(resources, Resource.Mipmap.videoicon);
            foreach (string file in files)
            {
                var image = new StatusImageData()
                {
                    Path = file,
                    FileUri = Uri.Parse(file),
                    CreatedTime = File.GetCreationTime(file)
                };
                if (IsVideo(file))
                {
                    image.Thumbnail = ThumbnailUtils.CreateVideoThumbnail(file, ThumbnailKind.FullScreenKind);
                    // CreateVideoThumbnail can return null; in that case a stock video drawable is
                    // used as-is, with no overlay.
                    if (image.Thumbnail == null)
                    {
                        image.Thumbnail = BitmapFactory.DecodeResource(resources, Resource.Drawable.video);
                    }
                    else
                    {
                        image.Thumbnail = overlayBitmapToCenter(image.Thumbnail, videoIcon);
                    }

                    image.IsVideo = true;
                }
                else
                {
                    try
                    {
                        // Sampled down from full size, but no smaller than a grid cell.
                        var options = new BitmapFactory.Options { InJustDecodeBounds = true };
                        // With InJustDecodeBounds set, this first pass only fills OutWidth and
                        // OutHeight and allocates no pixels.
                        BitmapFactory.DecodeFile(file, options);
                        // The shorter side is divided by the cell size in pixels, and the result
                        // is truncated to an int with a floor of 1. For example, a 1000x1500 image
                        // with a 120 px cell gives 1000/120 = 8.33, so the sample size is 8. A
                        // 100x100 image gives 0.83, which is raised to 1, so it decodes at full
                        // size.
                        options.InSampleSize = (int)Math.Max(1, Math.Min(options.OutWidth, options.OutHeight) / resources.GetDimension(Resource.Dimension.ImageWidthHeight));
                        options.InJustDecodeBounds = false;
                        image.Thumbnail = BitmapFactory.DecodeFile(file, options);
                    }
                    catch (Exception)
                    {
                    }
                }

                images.Add(image);
            }
            return images.OrderByDescending(i => i.CreatedTime).ToList();
        }

        /// <summary>
        /// Draws bitmap2 centred over a copy of bitmap1 that has the same size and config. For
        /// example, a 640x480 frame and a 100x100 icon give offsets of 270 and 190. An icon larger
        /// than the frame gets negative offsets and is clipped.
        /// </summary>
        private static Bitmap overlayBitmapToCenter(Bitmap bitmap1, Bitmap bitmap2)
        {
            int bitmap1Width = bitmap1.Width;
            int bitmap1Height = bitmap1.Height;
            int bitmap2Width = bitmap2.Width;
            int bitmap2Height = bitmap2.Height;

            float marginLeft = (float)(bitmap1Width * 0.5 - bitmap2Width * 0.5);
            float marginTop = (float)(bitmap1Height * 0.5 - bitmap2Height * 0.5);

            Bitmap overlayBitmap = Bitmap.CreateBitmap(bitmap1Width, bitmap1Height, bitmap1.GetConfig());
            var canvas = new Android.Graphics.Canvas(overlayBitmap);
            canvas.DrawBitmap(bitmap1, new Android.Graphics.Matrix(), null);
            canvas.DrawBitmap(bitmap2, marginLeft, marginTop, null);

            return overlayBitmap;
        }

        private static bool IsVideo(string file)
        {
            // Plain substring tests that are case-sensitive, so "clip.MP4" is not treated as a
            // video, and ".mpe" also matches ".mpeg" paths.
            return file.Contains(".3gp") || file.Contains(".mpg") || file.Contains(".mpeg") || file.Contains(".mpe") || file.Contains(".mp4") || file.Contains(".avi");
        }

        private void OpenFile(int position)
        {
            try
            {
                // Images and videos both go to VideoPlayerActivity, with the path in the
                // "FilePath" extra. Only ActivityNotFoundException is caught.
                var intent = new Intent(this, typeof(VideoPlayerActivity));
                intent.PutExtra("FilePath", _adapter.Files[position].Path);
                StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText(this, "No application found which can open the file", ToastLength.Short).Show();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // grantResults is not examined, so a read is attempted whether or not access was
            // granted.
            if (requestCode == RequestCode.StoragePermissionRequestCode)
            {
                ReadImages();
            }
        }

        #region GoogleAds
        private void InitializeAdView()
        {
            // The view is only looked up here and starts hidden; LoadGoogleAdsTopBanner requests
            // the ad.
            GoogleTopAds = FindViewById<AdView>(Resource.Id.GoogleTopAds);
            GoogleTopAds.Visibility = ViewStates.Gone;
        }

        public void StartAds()
        {
            // Exceptions from finding the view or requesting the ad are swallowed, so a failure
            // leaves the gallery without an ad.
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
                    var adRequest = MainPageActivity
                        .AddTestDevices(new AdRequest.Builder())
                        .Build();
                    // StatusGalleryBannerListener is given this activity, and the request goes
                    // through MainPageActivity.AddTestDevices.
                    GoogleTopAds.AdListener = new StatusGalleryBannerListener(this);
                    GoogleTopAds.LoadAd(adRequest);
                });
            }
            catch (Exception)
            {
            }
        }

        public void StopAds()
        {
            // The null-conditional call covers a StartAds that failed before the view was found.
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
