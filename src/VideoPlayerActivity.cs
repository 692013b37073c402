/*
 * Full-screen pager over status images and videos. It starts on the file named by the FilePath
 * extra. Pages come from the gallery activity's static status list, or are loaded fresh when that
 * list is null. Each status adds one page factory to the pager adapter, which builds an image or
 * video page with share and save buttons. Page changes and a delayed call after binding both pass
 * the current index to the adapter's StopVideo.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using PauseIt.Adapter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PauseIt
{
    [Activity(Label = "Gallary", ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
    public class VideoPlayerActivity : BaseActivity
    {
        private ViewPager _pager;
        private GenericFragmentPagerAdaptor _adapter;
        private List<Models.StatusImageData> _statuses;

        public override int LayoutId => Resource.Layout.activity_gallary_viewer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            _pager = FindViewById<ViewPager>(Resource.Id.viewPager);
            _adapter = new GenericFragmentPagerAdaptor(SupportFragmentManager);
            _pager.Adapter = _adapter;
            _pager.SetPageTransformer(true, new ZoomOutPageTransformer());
            // On each page change, the index of the page now shown is passed to StopVideo.
            _pager.PageSelected += (e, a) =>
              {
                  _adapter.StopVideo(_pager.CurrentItem);
              };
            // FilePath is matched as a substring of each status path to choose the starting page.
            BindPager(Intent.GetStringExtra("FilePath"));
        }

        private void BindPager(string selectedFile)
        {
            // Reuses the gallery's cached list when it has been loaded, avoiding a second scan.
            _statuses = StatusGallaryActivity.StatusImages == null ? StatusGallaryActivity.GetStatusImages(this) : StatusGallaryActivity.StatusImages;
            foreach (var status in _statuses)
            {
                // The factory runs when the pager builds the page, not now. Each foreach iteration
                // captures its own status variable, so each page binds its own item.
                _adapter.AddFragmentView((context, inflater, container, savedInstanceState) =>
                {
                    var view = inflater.Inflate(Resource.Layout.page_layout, container, false);
                    var spinnerLayout = view.FindViewById<RelativeLayout>(Resource.Id.spinner_layout);
                    var videoView = view.FindViewById<CustomVideoView>(Resource.Id.video_status);
                    var imageView = view.FindViewById<ImageView>(Resource.Id.status_image_view);
                    if (status.IsVideo)
                    {
                        // The thumbnail is used as the video view's background, so a frame shows
                        // before playback. Z-order on top keeps the surface above the page.
                        videoView.Background = new BitmapDrawable(status.Thumbnail);
                        videoView.SetZOrderOnTop(true);
                        spinnerLayout.Visibility = ViewStates.Visible;
                        imageView.Visibility = ViewStates.Gone;
                        var playButton = view.FindViewById<ImageView>(Resource.Id.playButton);
                        var mediaController = new MediaController(context);
                        mediaController.SetAnchorView(videoView);


                        videoView.SetVideoPath(status.Path);
                        videoView.SetMediaController(mediaController);
                        // The play button starts playback. The view's start and stop events hide
                        // and reshow the button, so its visibility follows the playback state.
                        playButton.Click += (e, s) =>
                        {
                            videoView.Start();
                        };
                        videoView.OnStart += (e, s) =>
                        {
                            playButton.Visibility = ViewStates.Gone;
                        };
                        videoView.OnStop += (e, s) =>
                        {
                            playButton.Visibility = ViewStates.Visible;
                        };
                    }
                    else
                    {
                        spinnerLayout.Visibility = ViewStates.Gone;
                        imageView.Visibility = ViewStates.Visible;
                        try
                        {
                            // A URI that fails to load leaves the image empty instead of crashing
                            // the page.
                            imageView.SetImageURI(status.FileUri);
                        }
                        catch (Exception)
                        {
                        }
                    }


                    var shareButton = view.FindViewById<ImageView>(Resource.Id.share_button);
                    shareButton.Click += (e, s) =>
                    {

                        ShareCompat.IntentBuilder.From(this)
                        .SetType(status.IsVideo ? "video/*" : "image/jpeg")
                        .SetChooserTitle("Share using")
                        .SetStream(status.FileUri)
                        .StartChooser();
                    };
                    var saveButton = view.FindViewById<ImageView>(Resource.Id.downlodButton);
                    saveButton.Click += (e, s) =>
                    {


                        // Copies into a folder named "Pause It" under public Pictures, creating it
                        // on first save.
                        var picturesPath = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures).Path;
                        var directory = System.IO.Path.Combine(picturesPath, "Pause It");
                        if (!System.IO.Directory.Exists(directory))
                        {
                            System.IO.Directory.CreateDirectory(directory);
                        }

                        var path = System.IO.Path.Combine(directory, System.IO.Path.GetFileName(status.Path));
                        // File.Copy without overwrite throws if the target exists, so an earlier
                        // copy of the same file name is deleted first. Saving twice therefore
                        // replaces the file.
                        if (System.IO.File.Exists(path))
                        {
                            System.IO.File.Delete(path);
                        }
                        System.IO.File.Copy(status.Path, path);
                        // Asks the media scanner to index the new file so the gallery shows it
                        // without a rescan.
                        MediaScannerConnection.ScanFile(ApplicationContext, new string[] { path }, null, null);
                        if (status.IsVideo)
                        {
                            Toast.MakeText(this, $"Video saved successfully in gallery", ToastLength.Short).Show();
                        }
                        else
                        {
                            Toast.MakeText(this, $"Image saved successfully in gallery", ToastLength.Short).Show();
                        }
                    };
                    return view;
                });
            }


            // Selects the first status whose path contains the requested name. Example: a FilePath
            // of "b.jpg" with paths ".../a.mp4" and ".../b.jpg" gives index 1. No match gives -1,
            // which falls back to the first page.
            var selectedImageIndex = _statuses.FindIndex(k => k.Path.Contains(selectedFile));
            if (selectedImageIndex == -1)
            {
                selectedImageIndex = 0;
            }
            // The adapter is assigned again after all pages are added, so the pager picks up the
            // full page set before jumping to the chosen page.
            _pager.Adapter = _adapter;
            // false jumps straight to the page without a scroll animation.
            _pager.SetCurrentItem(selectedImageIndex, false);
            // Waits one second off the UI thread, then calls StopVideo for the current page on the
            // UI thread. The direct jump above may not raise PageSelected, so this covers the
            // starting page.
            Task.Run(async () =>
             {
                 await Task.Delay(1000);
                 RunOnUiThread(() => _adapter.StopVideo(_pager.CurrentItem));
             });
        }
    }
}
