/*
 * Backs a list of installed-app entries: each row shows an entry's name and icon, inflated from a
 * row layout or reused from a recycled view. The view holder looks up the label and image views of
 * a row. The entry class carries the name, icon, task affinity and package name.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace PauseIt
{
    public class AppListAdapter : BaseAdapter<ApplicationItem>
    {
        private readonly Activity _activity;
        public List<ApplicationItem> Items;

        public AppListAdapter(Activity activity, List<ApplicationItem> items)
        {
            _activity = activity;
            Items = items;
        }

        /// <summary>
        /// The item id is simply the row position, so ids change whenever the list is reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused as is. Otherwise a new row is inflated without a parent. A
            // new holder is built on every call, so both child lookups run each time.
            var view = convertView ?? View.Inflate(_activity, Resource.Layout.ListItemLayout, null);
            var appListViewHolder = new AppListViewHolder(view);

            var iconInfo = Items[position];

            appListViewHolder.Label.Text = iconInfo.AppName;
            appListViewHolder.Image.SetImageDrawable(iconInfo.AppIcon);

            return view;
        }

        /// <summary>
        /// Reads the public list live, so replacing or changing Items takes effect only once the
        /// list view asks for the rows again.
        /// </summary>
        public override int Count => Items.Count;

        public override ApplicationItem this[int position] => Items[position];
    }

    public class AppListViewHolder
    {
        public readonly TextView Label;
        public readonly ImageView Image;
        public AppListViewHolder(View view)
        {
            Label = view.FindViewById<TextView>(Resource.Id.iconLabel);
            Image = view.FindViewById<ImageView>(Resource.Id.iconImage);
        }
    }

    public class ApplicationItem
    {

        public string AppName { get; set; }

        public Android.Graphics.Drawables.Drawable AppIcon { get; set; }

        public string TaskAffinity { get; set; }

        public string PackageName { get; set; }
    }
}
