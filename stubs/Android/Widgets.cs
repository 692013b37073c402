// Stand-in for Mono.Android's Android.Views and Android.Widget parts: views keep their state so
// that the Device can show and press them. Only the members that the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;

namespace Android.Views
{
    /// <summary>
    /// Builds views from layout XML by finding, through reflection over the Device's assemblies, a
    /// View type with each tag's simple name. Views keep their state in plain properties. ContentOf
    /// renders the visible views as text so that the Device can show and press them.
    /// </summary>
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public int Id { get; set; } = -1;

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public Drawable Background { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public float ScaleX { get; set; } = 1;

        public float ScaleY { get; set; } = 1;

        public float Alpha { get; set; } = 1;

        public event EventHandler Click;

        /// <summary>
        /// Padding is ignored in this stub.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public T FindViewById<T>(int id) where T : View => Find(id) as T;

        public static View Inflate(Context context, int resource, ViewGroup root) => LayoutInflater.From(context).Inflate(resource, root);

        internal View Find(int id) => Id == id ? this : Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        internal virtual IEnumerable<View> Children => Enumerable.Empty<View>();

        /// <summary>
        /// The views shown inside this one.
        /// </summary>
        internal virtual IEnumerable<View> Shown => Children;

        internal virtual string Content => null;

        /// <summary>
        /// What a view shows, with that of the views inside it; the named ones only where asked.
        /// </summary>
        internal static string ContentOf(View view, bool named) =>
            string.Join(" ", new[] { view.Content }
                .Concat(view.Shown.Where(c => c.Visibility == ViewStates.Visible && (named || c.Id == -1)).Select(c => ContentOf(c, named)))
                .Where(t => !string.IsNullOrEmpty(t)));
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public void AddView(View child) => _children.Add(child);

        internal override IEnumerable<View> Children => _children;

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
            }
        }
    }

    public class ActionMode : Java.Lang.Object
    {
    }

    public interface IMenuItem
    {
        int ItemId { get; }
    }

    public interface IMenu
    {
    }

    internal class Menu : IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
    }

    internal class MenuItem : IMenuItem
    {
        public int ItemId { get; set; }

        public string Title { get; set; }
    }

    public class MenuInflater : Java.Lang.Object
    {
        private readonly Context _context;

        internal MenuInflater(Context context)
        {
            _context = context;
        }

        public void Inflate(int menuRes, IMenu menu)
        {
            // Only the root's item elements are read, with just their id and title; every other
            // menu attribute is dropped.
            foreach (var item in XDocument.Load(_context.Resources.FilePath(menuRes)).Root.Elements("item"))
            {
                ((Menu)menu).Items.Add(new MenuItem { ItemId = LayoutInflater.IdOf(_context, item), Title = LayoutInflater.Attribute(item, "title") });
            }
        }
    }

    /// <summary>
    /// Makes each tag of a layout as the view class of that simple name.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context _context;

        private LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        /// <summary>
        /// Returns the inflated view even when it is attached, whereas Android's inflater returns
        /// the root in that case.
        /// </summary>
        public View Inflate(int resource, ViewGroup root, bool attachToRoot = true)
        {
            var view = Make(XDocument.Load(_context.Resources.FilePath(resource)).Root);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
            }
            return view;
        }

        internal static string Attribute(XElement element, string name) => (string)element.Attribute(XName.Get(name, "http://schemas.android.com/apk/res/android"));

        internal static int IdOf(Context context, XElement element)
        {
            var id = Attribute(element, "id");
            return id == null ? -1 : context.Device.ResourceIds["id/" + id.Split('/')[1]];
        }

        private View Make(XElement element)
        {
            var name = element.Name.LocalName.Split('.').Last();
            // A tag with no matching View type throws InvalidOperationException from First, where
            // Android throws an InflateException.
            var type = _context.Device.Assemblies.SelectMany(a => a.GetTypes()).First(t => t.Name == name && typeof(View).IsAssignableFrom(t));
            var view = (View)Activator.CreateInstance(type, _context);
            view.Id = IdOf(_context, element);
            view.Visibility = Attribute(element, "visibility") == "gone" ? ViewStates.Gone : Attribute(element, "visibility") == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            if (view is Widget.TextView textView)
            {
                // The text attribute is used as written, so an @string reference stays literal
                // instead of being resolved as Android would.
                textView.Text = Attribute(element, "text") ?? "";
            }
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Make(child));
            }
            return view;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly Context _context;
        private readonly string _text;

        private Toast(Context context, string text)
        {
            _context = context;
            _text = text;
        }

        /// <summary>
        /// The duration is ignored; showing only appends the text to the Device's Toasts list.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text);

        public void Show() => _context.Device.Toasts.Add(_text);
    }

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        /// <summary>
        /// Spans are dropped and only the plain string is kept, unlike Android, which keeps the
        /// styled text.
        /// </summary>
        public void SetText(ISpanned text, BufferType type) => Text = text.ToString();

        internal override string Content => Text;

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool _checked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        internal override string Content => (Checked ? "[x] " : "[ ] ") + Text;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        private object _image;

        public ImageView(Context context) : base(context)
        {
        }

        public void SetImageURI(Net.Uri uri) => _image = uri;

        public void SetImageBitmap(Bitmap bitmap) => _image = bitmap;

        public void SetImageDrawable(Drawable drawable) => _image = drawable;

        /// <summary>
        /// The scale type is ignored.
        /// </summary>
        public void SetScaleType(ScaleType scaleType)
        {
        }

        internal override string Content => _image == null ? null : "image " + _image;

        public sealed class ScaleType : Java.Lang.Object
        {
            public static readonly ScaleType CenterCrop = new ScaleType();
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class TimePicker : View
    {
        public TimePicker(Context context) : base(context)
        {
        }

        public int Hour { get; set; }

        public int Minute { get; set; }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => null;
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context)
        {
        }

        public BaseAdapter Adapter { get; set; }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        internal virtual void Choose(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));

        /// <summary>
        /// Each row is rendered from a fresh GetView with a null convertView, so no views are
        /// recycled.
        /// </summary>
        internal string Row(int position) => ContentOf(Adapter.GetView(position, null, this), true);

        internal override string Content =>
            string.Concat(Enumerable.Range(0, Adapter?.Count ?? 0).Select(i => $"\n    [{i}] {Row(i)}"));

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }

    public class AbsListView : AdapterView
    {
        public AbsListView(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context)
        {
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context)
        {
        }

        public int SelectedItemPosition { get; private set; }

        /// <summary>
        /// Setting the selection raises no event, whereas an Android Spinner reports it to its
        /// item-selected listener.
        /// </summary>
        public void SetSelection(int position) => SelectedItemPosition = position;

        internal override void Choose(int position) => SetSelection(position);

        internal override string Content => Adapter == null || Adapter.Count == 0 ? null : Row(SelectedItemPosition);
    }

    public class MediaController : Java.Lang.Object
    {
        public MediaController(Context context)
        {
        }

        public void SetAnchorView(View view)
        {
        }
    }

    /// <summary>
    /// No decoder: a video plays between Start and Pause.
    /// </summary>
    public class VideoView : View
    {
        private string _path;

        public VideoView(Context context) : base(context)
        {
        }

        public VideoView(Context context, Util.IAttributeSet attrs) : base(context)
        {
        }

        public VideoView(Context context, Util.IAttributeSet attrs, int defStyleAttr) : base(context)
        {
        }

        public bool IsPlaying { get; private set; }

        public void SetVideoPath(string path) => _path = path;

        public void SetMediaController(MediaController controller)
        {
        }

        public void SetZOrderOnTop(bool onTop)
        {
        }

        public virtual void Start() => IsPlaying = _path != null;

        public virtual void Pause() => IsPlaying = false;

        internal override string Content => _path == null ? null : $"video {_path} ({(IsPlaying ? "playing" : "paused")})";
    }
}
