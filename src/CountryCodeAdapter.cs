/*
 * Backs a list of country dialling codes: each row shows an entry's dial code and name. The holder
 * looks up the two text views of a recycled or freshly inflated row, so GetView only assigns text.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using PauseIt.Models;
using System.Collections.Generic;

namespace PauseIt
{
    public class CountryCodeAdapter : BaseAdapter<CountryCode>
    {
        public List<CountryCode> CountryCodes { get; set; }
        Activity _activity;

        public CountryCodeAdapter(Activity activity, List<CountryCode> countryCodes)
        {
            CountryCodes = countryCodes;
            _activity = activity;
        }

        public override CountryCode this[int position] => CountryCodes[position];

        public override int Count => CountryCodes.Count;

        /// <summary>
        /// Uses the position as the id, so ids are only stable while the list is unchanged.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Rows are inflated without a parent when no recycled view is given. The holder is
            // rebuilt on every call.
            var view = convertView ?? View.Inflate(_activity, Resource.Layout.country_layout, null);
            var countryViewHolder = new CountryViewHolder(view);
            var code = CountryCodes[position];
            countryViewHolder.Code.Text = code.dial_code;
            countryViewHolder.CountryName.Text = code.name;
            return view;
        }
    }

    public class CountryViewHolder
    {
        public readonly TextView Code;
        public readonly TextView CountryName;
        public CountryViewHolder(View view)
        {
            Code = view.FindViewById<TextView>(Resource.Id.code);
            CountryName = view.FindViewById<TextView>(Resource.Id.name);
        }
    }
}
