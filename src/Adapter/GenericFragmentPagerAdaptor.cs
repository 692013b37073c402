using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;

namespace PauseIt.Adapter
{
    /// <summary>
    /// A page for each added factory; the page's view is made when the pager first builds it.
    /// </summary>
    public class GenericFragmentPagerAdaptor : FragmentPagerAdapter
    {
        private readonly List<Fragment> _fragments = new List<Fragment>();

        public GenericFragmentPagerAdaptor(FragmentManager fragmentManager) : base(fragmentManager)
        {
        }

        public override int Count => _fragments.Count;

        public override Fragment GetItem(int position)
        {
            return _fragments[position];
        }

        public void AddFragmentView(Func<Context, LayoutInflater, ViewGroup, Bundle, View> view)
        {
            _fragments.Add(new GenericViewFragment(view));
        }

        /// <summary>
        /// Pauses the video of the page at that position, where the page is made and has one.
        /// </summary>
        public void StopVideo(int position)
        {
            _fragments[position].View?.FindViewById<CustomVideoView>(Resource.Id.video_status)?.Pause();
        }

        private class GenericViewFragment : Fragment
        {
            private readonly Func<Context, LayoutInflater, ViewGroup, Bundle, View> _view;

            public GenericViewFragment(Func<Context, LayoutInflater, ViewGroup, Bundle, View> view)
            {
                _view = view;
            }

            public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                return _view(Context, inflater, container, savedInstanceState);
            }
        }
    }
}
