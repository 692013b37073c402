// Stand-in for Android Support v4 and v7 (Xamarin.Android.Support.*): only the members that the
// app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    /// <summary>
    /// Imitates the support library classes the app calls: a pager builds a fragment's view once
    /// through OnCreateView, permission requests and checks go to the Device, and the builders fill
    /// one Intent, Notification or AlertDialog.
    /// </summary>
    public class FragmentActivity : Activity
    {
        /// <summary>
        /// Each read gives a new manager that carries only the context; it runs no fragment
        /// transactions and keeps no fragments.
        /// </summary>
        public FragmentManager SupportFragmentManager => new FragmentManager(this);
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly Context Context;

        internal FragmentManager(Context context)
        {
            Context = context;
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public Context Context { get; internal set; }

        public Views.View View { get; internal set; }

        public virtual Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
    }

    public abstract class FragmentPagerAdapter : V4.View.PagerAdapter
    {
        private readonly FragmentManager _fragmentManager;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            _fragmentManager = fm;
        }

        public abstract Fragment GetItem(int position);

        /// <summary>
        /// Only OnCreateView runs here, and only while the fragment has no view; the support
        /// library would also drive the fragment's other lifecycle callbacks.
        /// </summary>
        internal override Views.View InstantiateItem(ViewGroup container, int position)
        {
            var fragment = GetItem(position);
            if (fragment.View == null)
            {
                fragment.Context = _fragmentManager.Context;
                fragment.View = fragment.OnCreateView(LayoutInflater.From(fragment.Context), container, null);
            }
            return fragment.View;
        }
    }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => activity.Device.RequestPermissions(activity, permissions, requestCode);
    }

    public class ShareCompat
    {
        public class IntentBuilder : Java.Lang.Object
        {
            private readonly Activity _activity;
            private readonly Intent _intent = new Intent(Intent.ActionSend);
            private string _chooserTitle;

            private IntentBuilder(Activity activity)
            {
                _activity = activity;
            }

            public static IntentBuilder From(Activity launchingActivity) => new IntentBuilder(launchingActivity);

            public IntentBuilder SetType(string mimeType)
            {
                _intent.Type = mimeType;
                return this;
            }

            public IntentBuilder SetChooserTitle(string title)
            {
                _chooserTitle = title;
                return this;
            }

            public IntentBuilder SetText(string text)
            {
                _intent.PutExtra(Intent.ExtraText, text);
                return this;
            }

            public IntentBuilder SetStream(Net.Uri streamUri)
            {
                _intent.PutExtra(Intent.ExtraStream, streamUri.ToString());
                return this;
            }

            public void StartChooser() => _activity.StartActivity(Intent.CreateChooser(_intent, _chooserTitle));
        }
    }

    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            /// <summary>
            /// The icon, auto-cancel and sound setters all ignore their arguments in this stub.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetContentTitle(string title)
            {
                _notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.Text = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetSound(Net.Uri sound) => this;

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            /// <summary>
            /// Every call returns the same Notification, so later setter calls also change
            /// notifications that were already built, unlike the support builder.
            /// </summary>
            public Notification Build() => _notification;
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class PermissionChecker
    {
        public const int PermissionGranted = 0;
        public const int PermissionDenied = -1;

        public static int CheckSelfPermission(Context context, string permission) =>
            context.Device.Granted.Contains(permission) ? PermissionGranted : PermissionDenied;
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        internal abstract Views.View InstantiateItem(ViewGroup container, int position);
    }

    /// <summary>
    /// Makes the current page and those beside it, and shows the current one.
    /// </summary>
    public class ViewPager : ViewGroup
    {
        private PagerAdapter _adapter;
        private IPageTransformer _transformer;
        private Views.View _page;

        public ViewPager(Context context) : base(context)
        {
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public int CurrentItem { get; private set; }

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                Populate();
            }
        }

        /// <summary>
        /// The drawing-order flag is ignored; only the transformer is kept.
        /// </summary>
        public void SetPageTransformer(bool reverseDrawingOrder, IPageTransformer transformer) => _transformer = transformer;

        public void SetCurrentItem(int item, bool smoothScroll)
        {
            // An out-of-range item is ignored here, while the support ViewPager clamps it to the
            // first or last page.
            if (_adapter == null || item < 0 || item >= _adapter.Count || item == CurrentItem)
            {
                return;
            }
            CurrentItem = item;
            Populate();
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        private void Populate()
        {
            _page = null;
            for (var i = Math.Max(0, CurrentItem - 1); i <= CurrentItem + 1 && i < (_adapter?.Count ?? 0); i++)
            {
                var page = _adapter.InstantiateItem(this, i);
                _transformer?.TransformPage(page, i - CurrentItem);
                _page = i == CurrentItem ? page : _page;
            }
        }

        internal override IEnumerable<Views.View> Shown => _page == null ? Enumerable.Empty<Views.View>() : new[] { _page };

        internal override string Content => _adapter == null ? null : $"page {CurrentItem + 1} of {_adapter.Count}";

        public interface IPageTransformer
        {
            void TransformPage(Views.View page, float position);
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
        }
    }

    public class AppCompatActivity : V4.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        /// <summary>
        /// The toolbar is ignored; the ActionBar made here only offers a SetDisplayHomeAsUpEnabled
        /// that does nothing.
        /// </summary>
        public void SetSupportActionBar(V7.Widget.Toolbar toolbar) => SupportActionBar = new ActionBar();
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context)
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog;

            /// <summary>
            /// The theme id is ignored.
            /// </summary>
            public Builder(Context context, int themeResId)
            {
                _dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                _dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Items = items;
                _dialog.ItemClick = handler;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Buttons.Add((text, (int)DialogButtonType.Positive, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Buttons.Add((text, (int)DialogButtonType.Negative, handler));
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                _dialog.Cancelable = cancelable;
                return this;
            }

            public AlertDialog Create() => _dialog;

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }
    }
}
