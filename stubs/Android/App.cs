// Stand-in for Mono.Android's Android.App part: activities, the application, services, dialogs
// and notifications, run by the Device. Only the members that the app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2
    }

    public enum StartCommandResult
    {
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0
    }

    public enum NotificationImportance
    {
        High = 4
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Application : ContextWrapper
    {
        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : ContextWrapper
    {
        internal View Content;
        internal Menu Menu;
        internal bool Started;
        internal bool Resumed;

        public Intent Intent { get; set; }

        public bool IsFinishing { get; internal set; }

        public MenuInflater MenuInflater => new MenuInflater(this);

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnActionModeFinished(ActionMode mode)
        {
        }

        public virtual void OnBackPressed() => Finish();

        public void Finish() => Device.Finish(this);

        public void SetContentView(int layoutResID) => Content = LayoutInflater.From(this).Inflate(layoutResID, null);

        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);

        public void RunOnUiThread(Action action) => Device.RunOnUiThread(action);

        public override void StartActivity(Intent intent) => Device.StartActivity(intent, this, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => Device.StartActivity(intent, this, requestCode);
    }

    public abstract class Service : ContextWrapper
    {
        internal bool Running;
        internal readonly List<IServiceConnection> Connections = new List<IServiceConnection>();

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }
    }

    /// <summary>
    /// A dialog on the Device: title, message, items and buttons, pressed by their text.
    /// </summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal readonly Context Owner;
        internal string Title;
        internal string Message;
        internal string[] Items;
        internal EventHandler<DialogClickEventArgs> ItemClick;
        internal readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons = new List<(string, int, EventHandler<DialogClickEventArgs>)>();
        internal bool Cancelable = true;

        public Dialog(Context context)
        {
            Owner = context;
        }

        public void SetTitle(string title) => Title = title;

        public void SetCancelable(bool flag) => Cancelable = flag;

        public void Show() => Owner.Device.Dialogs.Add(this);

        public void Dismiss() => Owner.Device.Dialogs.Remove(this);

        internal virtual string Describe() =>
            "dialog:" + (Title == null ? "" : " " + Title) + (Message == null ? "" : "\n  " + Message) +
            (Items == null ? "" : "\n  items: " + string.Join(" | ", Items)) +
            (Buttons.Count == 0 ? "" : "\n  buttons: " + string.Join(" | ", Buttons.OrderBy(b => -b.Which).Select(b => b.Text)));

        internal bool Press(string text)
        {
            var index = Items == null ? -1 : Array.IndexOf(Items, text);
            var button = Buttons.FirstOrDefault(b => b.Text == text);
            if (index < 0 && button.Text == null)
            {
                return false;
            }
            Dismiss();
            if (index >= 0)
            {
                ItemClick?.Invoke(this, new DialogClickEventArgs(index));
            }
            else
            {
                Click(button.Which, button.Handler);
            }
            return true;
        }

        internal virtual void Click(int which, EventHandler<DialogClickEventArgs> handler) => handler?.Invoke(this, new DialogClickEventArgs(which));
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message) => Message = message;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => Buttons.Add((text, whichButton, handler));
    }

    public class TimePickerDialog : AlertDialog
    {
        private readonly EventHandler<TimeSetEventArgs> _callBack;
        internal readonly TimePicker Picker;

        /// <summary>
        /// The theme and is24HourView arguments are ignored here, while Android applies them to the
        /// picker's look and clock format.
        /// </summary>
        public TimePickerDialog(Context context, int themeResId, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            _callBack = callBack;
            Picker = new TimePicker(context) { Hour = hourOfDay, Minute = minute };
            SetButton((int)DialogButtonType.Positive, "OK", null);
        }

        internal override string Describe() => base.Describe() + $"\n  time {Picker.Hour}:{Picker.Minute:00}";

        internal override void Click(int which, EventHandler<DialogClickEventArgs> handler)
        {
            if (which == (int)DialogButtonType.Positive)
            {
                _callBack(Picker, new TimeSetEventArgs(Picker.Hour, Picker.Minute));
            }
            base.Click(which, handler);
        }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute)
            {
                HourOfDay = hourOfDay;
                Minute = minute;
            }

            public int HourOfDay { get; }

            public int Minute { get; }
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        internal readonly string Id;

        /// <summary>
        /// Name and importance are dropped here, whereas Android stores them and uses the
        /// importance to decide how the channel's notifications interrupt.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        internal string ChannelId;
        internal string Title;
        internal string Text;
        internal PendingIntent ContentIntent;
    }

    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent;

        /// <summary>
        /// Request code and flags are ignored, so every call gives a new object; on Android they
        /// decide whether an existing PendingIntent is matched and, with UpdateCurrent, has its
        /// extras replaced.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent };
    }

    public class NotificationManager : Java.Lang.Object
    {
        private readonly Device _device;

        internal NotificationManager(Device device)
        {
            _device = device;
        }

        public static NotificationManager FromContext(Context context) => new NotificationManager(context.Device);

        public void CreateNotificationChannel(NotificationChannel channel) => _device.AddChannel(channel.Id);

        /// <summary>
        /// As on Android 8 and later, a notification on a channel that was never made is dropped.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            // The id is ignored, so a second Notify with the same id adds another entry, whereas
            // Android replaces the notification shown under that id.
            if (_device.Channels.Contains(notification.ChannelId))
            {
                _device.Notifications.Add(notification);
            }
        }
    }

    public class ActivityManager : Java.Lang.Object
    {
        /// <summary>
        /// Always empty here, unlike Android, which lists the calling app's own tasks.
        /// </summary>
        public IList<AppTask> AppTasks => new List<AppTask>();

        public class AppTask : Java.Lang.Object
        {
            public RecentTaskInfo TaskInfo { get; }
        }

        public class RecentTaskInfo : Java.Lang.Object
        {
            public Intent BaseIntent { get; }
        }
    }
}
