/*
 * Feeds a grid or list with one square ImageView per StatusImageData item, reusing recycled views
 * and choosing between each file's URI and its thumbnail bitmap. overlayBitmapToCenter separately
 * draws one bitmap centred on another.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using PauseIt.Models;

namespace PauseIt
{
    public class StatusImageAdapter : BaseAdapter
    {
        private Context context;

        /// <summary>
        /// The constructor copies the caller's items into this list, so later changes to the
        /// caller's list do not reach the adapter; a null list leaves it empty.
        /// </summary>
        public List<StatusImageData> Files = new List<StatusImageData>();

        public StatusImageAdapter(Context c, List<StatusImageData> files)
        {
            if (files != null)
            {
                Files.AddRange(files);
            }

            context = c;
        }

        public override int Count
        {
            get { return Files.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return 0;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ImageView imageView = null;

            // GetDimension already returns pixels for the screen's density.
            float ImageSize = context.Resources.GetDimension(Resource.Dimension.ImageWidthHeight);

            // A new view is sized from the dimension resource and center-cropped; a recycled view
            // is assumed already set up, so only its image changes below.
            if (convertView == null)
            {

                imageView = new ImageView(context);
                imageView.LayoutParameters = new AbsListView.LayoutParams((int)ImageSize, (int)ImageSize);
                imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
                imageView.SetPadding(0, 0, 0, 0);
            }
            else
            {
                imageView = (ImageView)convertView;
            }

            // Non-video items without a thumbnail load from their URI; videos, and any item with a
            // thumbnail, show the thumbnail bitmap.
            if (!Files[position].IsVideo && Files[position].Thumbnail == null)
            {
                imageView.SetImageURI(Files[position].FileUri);
            }
            else
            {
                imageView.SetImageBitmap(Files[position].Thumbnail);
            }

            return imageView;
        }

        public Bitmap overlayBitmapToCenter(Bitmap bitmap1, Bitmap bitmap2)
        {
            float ImageSize = TypedValue.ApplyDimension(ComplexUnitType.Dip, context.Resources.GetDimension(Resource.Dimension.ImageWidthHeight), context.Resources.DisplayMetrics);

            int bitmap1Width = bitmap1.Width;
            int bitmap1Height = bitmap1.Height;
            int bitmap2Width = bitmap2.Width;
            int bitmap2Height = bitmap2.Height;

            // For a 200x100 base and a 50x40 overlay the offsets are left 75 and top 30; an
            // overlay larger than the base gets negative offsets and is clipped at the edges.
            float marginLeft = (float)(bitmap1Width * 0.5 - bitmap2Width * 0.5);
            float marginTop = (float)(bitmap1Height * 0.5 - bitmap2Height * 0.5);

            // The result takes the base bitmap's size and config, and neither input is changed.
            Bitmap overlayBitmap = Bitmap.CreateBitmap(bitmap1Width, bitmap1Height, bitmap1.GetConfig());
            Canvas canvas = new Canvas(overlayBitmap);

            canvas.DrawBitmap(bitmap1, new Matrix(), null);
            canvas.DrawBitmap(bitmap2, marginLeft, marginTop, null);

            return overlayBitmap;
        }   
    }
}
