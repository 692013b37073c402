// The Device: a stand-in Android phone. It boots the app, keeps its activity stack, services,
// dialogs, notifications, VPN and storage, runs the UI thread's queue, takes the commands of the
// console and the tests, and prints the screen after each one.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Firebase.Database;
using Firebase.Iid;
using Firebase.Messaging;

namespace Android
{
    public class Device
    {
        internal record VpnState(string Session, List<string> Apps, OS.ParcelFileDescriptor Interface);

        private class External
        {
            public string Text;
            public Activity Caller;
            public int RequestCode;
            public Action OnBack;
        }

        private class UiContext : SynchronizationContext
        {
            private readonly Device _device;

            public UiContext(Device device)
            {
                _device = device;
            }

            /// <summary>
            /// Posted work waits in the device's queue and runs only while Settle or the wait
            /// command drains it between commands, whereas Android's main looper runs posted
            /// callbacks continuously.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => _device.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => _device.RunOnUiThread(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }

        public static Device Current { get; private set; }

        internal readonly string Dir;
        internal readonly string Output;
        internal readonly string Storage;
        internal readonly Assembly[] Assemblies;
        internal readonly Dictionary<string, int> ResourceIds = new Dictionary<string, int>();
        internal readonly Dictionary<int, string> ResourceNames = new Dictionary<int, string>();
        internal readonly Dictionary<string, string> Installed = new Dictionary<string, string>();
        internal readonly HashSet<string> Granted = new HashSet<string>();
        internal readonly List<Dialog> Dialogs = new List<Dialog>();
        internal readonly List<string> Toasts = new List<string>();
        internal readonly List<Notification> Notifications = new List<Notification>();
        internal readonly List<(string Path, IChildEventListener Listener)> Listeners = new List<(string, IChildEventListener)>();
        internal readonly JsonObject Database;
        internal string PackageName;
        internal string VersionName;
        internal Application Application;
        internal bool VpnConsent;
        internal VpnState Vpn;
        internal string SimCountry = "us";
        private readonly List<object> _stack = new List<object>();
        private readonly Dictionary<Type, Service> _services = new Dictionary<Type, Service>();
        private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        private readonly ISharedPreferences _settings;
        private Thread _uiThread;
        private string _crash;

        public Device(string dir, Assembly app)
        {
            Current = this;
            Dir = Directory.CreateDirectory(dir).FullName;
            Storage = Directory.CreateDirectory(Path.Combine(Dir, "sdcard")).FullName;
            Output = Path.GetDirectoryName(app.Location);
            Assemblies = new[] { typeof(Device).Assembly, app };
            var resource = app.GetTypes().First(t => t.Name == "Resource" && t.DeclaringType == null);
            foreach (var type in resource.GetNestedTypes())
            {
                foreach (var field in type.GetFields())
                {
                    var name = (type.Name == "Dimension" ? "dimen" : type.Name.ToLowerInvariant()) + "/" + field.Name;
                    ResourceIds[name] = (int)field.GetValue(null);
                    ResourceNames[(int)field.GetValue(null)] = name;
                }
            }
            var dbPath = Path.Combine(Dir, "database.json");
            Database = File.Exists(dbPath) ? (JsonObject)JsonNode.Parse(File.ReadAllText(dbPath)) : new JsonObject();
            _settings = new SharedPreferences(Path.Combine(Dir, "device.json"));
        }

        public bool Ended { get; internal set; }

        /// <summary>
        /// The activity on top, if an activity is.
        /// </summary>
        public Activity Activity => Top as Activity;

        internal string Token => _settings.GetString("token", null);

        internal HashSet<string> Channels => new HashSet<string>(_settings.GetString("channels", "").Split(','));

        private object Top => _stack.LastOrDefault();

        /// <summary>
        /// The last dialog shown over the top activity.
        /// </summary>
        private Dialog OpenDialog => Dialogs.LastOrDefault(d => d.Owner == Activity);

        /// <summary>
        /// Makes the application, refreshes the push token on a first run, and starts the launcher
        /// activity with the extras given as NAME=VALUE.
        /// </summary>
        public string Boot(params string[] extras)
        {
            _uiThread = Thread.CurrentThread;
            // The app blocks pool threads with sleeps, as it may on a phone's many cores.
            ThreadPool.SetMinThreads(32, 32);
            SynchronizationContext.SetSynchronizationContext(new UiContext(this));
            var manifest = XDocument.Load(Path.Combine(Output, "Properties", "AndroidManifest.xml")).Root;
            PackageName = (string)manifest.Attribute("package");
            VersionName = (string)manifest.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android"));
            var types = Assemblies[1].GetTypes();
            var appType = types.First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            var label = appType.GetCustomAttribute<ApplicationAttribute>().Label;
            Installed[PackageName] = label.StartsWith("@string/") ? new Content.Res.Resources(this).Value("string", label.Substring(8)) : label;
            Installed["com.whatsapp"] = "WhatsApp";
            Installed["com.android.chrome"] = "Chrome";
            Installed["com.android.vending"] = "Play Store";
            Guard(() =>
            {
                Application = (Application)Activator.CreateInstance(appType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                Application.OnCreate();
                if (Token == null)
                {
                    _settings.Edit().PutString("token", Guid.NewGuid().ToString("N")).Commit();
                    ((FirebaseInstanceIdService)MakeService("com.google.firebase.INSTANCE_ID_EVENT")).OnTokenRefresh();
                }
                var intent = new Intent(Application, types.First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)) { Action = Intent.ActionMain };
                foreach (var extra in extras)
                {
                    intent.PutExtra(extra.Split('=')[0], extra.Substring(extra.IndexOf('=') + 1));
                }
                StartActivity(intent, null, -1);
            });
            Settle();
            return Screen();
        }

        /// <summary>
        /// Runs one command, lets the queued work run, and gives the screen.
        /// </summary>
        public string Run(string line)
        {
            var words = line.TrimStart().TrimEnd('\r', '\n').Split(' ', 2);
            var rest = words.Length > 1 ? words[1] : "";
            string said = null;
            Guard(() => said = Execute(words[0], rest));
            Settle();
            return said + Screen();
        }

        private string Execute(string command, string rest)
        {
            var args = rest.Split(' ', 2);
            var view = Activity?.Content == null || OpenDialog != null || !ResourceIds.ContainsKey("id/" + args[0]) ? null : Find(Activity.Content, v => v.Id == ResourceIds["id/" + args[0]]);
            switch (command)
            {
                case "tap" when view != null:
                    if (view.Enabled)
                    {
                        view.PerformClick();
                    }
                    return null;
                case "check" when view is CompoundButton button:
                    button.Checked = !button.Checked;
                    return null;
                case "type" when view is TextView text:
                    text.Text = args.Length > 1 ? args[1] : "";
                    return null;
                case "item" when view is AdapterView list:
                    list.Choose(int.Parse(args[1]));
                    return null;
                case "swipe" when OpenDialog == null && Find(Activity?.Content, v => v is Support.V4.View.ViewPager) is Support.V4.View.ViewPager pager:
                    pager.SetCurrentItem(int.Parse(rest), true);
                    return null;
                case "menu" when Activity != null:
                    if (Activity.Menu == null)
                    {
                        Activity.Menu = new Menu();
                        Activity.OnCreateOptionsMenu(Activity.Menu);
                    }
                    if (rest == "")
                    {
                        return "menu: " + string.Join(" | ", Activity.Menu.Items.Select(i => ResourceNames[i.ItemId].Substring(3) + " " + i.Title)) + "\n";
                    }
                    Activity.OnOptionsItemSelected(Activity.Menu.Items.First(i => i.ItemId == ResourceIds["id/" + rest]));
                    return null;
                case "button" when OpenDialog?.Press(rest) == true:
                    return null;
                case "time" when OpenDialog is TimePickerDialog picker:
                    picker.Picker.Hour = int.Parse(args[0]);
                    picker.Picker.Minute = int.Parse(args[1]);
                    return null;
                case "back":
                    Back();
                    return null;
                case "wait":
                    var end = DateTime.Now.AddSeconds(double.Parse(rest));
                    while (DateTime.Now < end && !Ended)
                    {
                        if (!RunQueued())
                        {
                            Thread.Sleep(10);
                        }
                    }
                    return null;
                case "push":
                    var parts = rest.Split('|');
                    var data = parts.Length > 2 ? new Dictionary<string, string> { ["Url"] = parts[2] } : new Dictionary<string, string>();
                    var message = new RemoteMessage(parts[0] + parts.ElementAtOrDefault(1) == "" ? null : new RemoteMessage.Notification(parts[0], parts.ElementAtOrDefault(1)), data);
                    ((FirebaseMessagingService)MakeService("com.google.firebase.MESSAGING_EVENT")).OnMessageReceived(message);
                    return null;
                case "db":
                    SetChild("Details", args[0], args.Length > 1 ? args[1] : "");
                    return null;
                case "notification" when int.TryParse(rest, out var number) && number >= 1 && number <= Notifications.Count:
                    var notification = Notifications[number - 1];
                    Notifications.Remove(notification);
                    if (notification.ContentIntent?.Intent != null)
                    {
                        StartActivity(notification.ContentIntent.Intent, null, -1);
                    }
                    return null;
                case "sim":
                    SimCountry = rest;
                    return null;
                case "install":
                    Installed[args[0]] = args.Length > 1 ? args[1] : args[0];
                    return null;
                case "uninstall":
                    Installed.Remove(rest);
                    return null;
                case "screen":
                    return null;
                default:
                    return $"cannot {command} {rest}\n";
            }
        }

        private void Back()
        {
            var dialog = OpenDialog;
            if (dialog != null)
            {
                if (dialog.Cancelable)
                {
                    dialog.Dismiss();
                }
            }
            else if (Top is External external)
            {
                _stack.Remove(external);
                if (external.Caller != null && external.RequestCode >= 0 && !external.Caller.IsFinishing)
                {
                    external.Caller.OnActivityResult(external.RequestCode, Result.Canceled, null);
                }
                Uncover(Activity);
                external.OnBack?.Invoke();
            }
            else
            {
                Activity?.OnBackPressed();
            }
        }

        private static View Find(View view, Func<View, bool> match) =>
            view == null || view.Visibility != ViewStates.Visible ? null : match(view) ? view : view.Shown.Select(c => Find(c, match)).FirstOrDefault(v => v != null);

        private void SetChild(string path, string key, string value)
        {
            var node = Database[path] as JsonObject ?? (JsonObject)(Database[path] = new JsonObject());
            var added = !node.ContainsKey(key);
            node[key] = value;
            File.WriteAllText(Path.Combine(Dir, "database.json"), Database.ToJsonString());
            foreach (var (_, listener) in Listeners.Where(l => l.Path == path).ToList())
            {
                if (added)
                {
                    listener.OnChildAdded(new DataSnapshot(key, value), null);
                }
                else
                {
                    listener.OnChildChanged(new DataSnapshot(key, value), null);
                }
            }
        }

        internal void AddChannel(string id) => _settings.Edit().PutString("channels", string.Join(",", Channels.Append(id).Distinct())).Commit();

        #region UI thread
        internal void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == _uiThread)
            {
                action();
            }
            else
            {
                Post(action);
            }
        }

        internal void Post(Action action) => _queue.Enqueue(action);

        private bool RunQueued()
        {
            var ran = false;
            while (!Ended && _queue.TryDequeue(out var action))
            {
                Guard(action);
                ran = true;
            }
            return ran;
        }

        /// <summary>
        /// Runs queued work until none has come for a short while.
        /// </summary>
        private void Settle()
        {
            for (var quiet = 0; quiet < 10 && !Ended;)
            {
                if (RunQueued())
                {
                    quiet = 0;
                }
                else
                {
                    quiet++;
                    Thread.Sleep(20);
                }
            }
        }

        /// <summary>
        /// An exception that escapes app code goes to the app's handler; unhandled, it ends the app.
        /// </summary>
        private void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                var cause = exception is TargetInvocationException invocation ? invocation.InnerException : exception;
                if (AndroidEnvironment.Raise(cause))
                {
                    Console.Error.WriteLine("handled by the app: " + cause.Message);
                }
                else
                {
                    _crash = "crash: " + cause + "\n";
                    Ended = true;
                }
            }
        }
        #endregion

        #region Activities and other apps
        internal void StartActivity(Intent intent, Activity caller, int requestCode)
        {
            var type = intent.Component?.Type;
            if (type != null)
            {
                Launch((Activity)Activator.CreateInstance(type), intent);
            }
            else if (intent.Action == Net.VpnService.ConsentAction)
            {
                Ask(caller, "Connection request", Installed[PackageName] + " wants to set up a VPN connection that allows it to monitor network traffic.", "OK", "Cancel", ok =>
                {
                    VpnConsent |= ok;
                    caller.OnActivityResult(requestCode, ok ? Result.Ok : Result.Canceled, null);
                });
            }
            else
            {
                var component = new PackageManager(this).Resolve(intent) ?? throw new ActivityNotFoundException("No Activity found to handle " + intent.Action + " " + intent.Data);
                var target = intent.Extras.TryGetValue(Intent.ExtraIntent, out var inner) ? (Intent)inner : null;
                var text = target == null
                    ? component.ClassName + (intent.Data == null ? "" : ": " + intent.Data)
                    : intent.GetStringExtra(Intent.ExtraTitle) + ": " + target.Type + " " + (target.GetStringExtra(Intent.ExtraText) ?? target.GetStringExtra(Intent.ExtraStream));
                ShowExternal(text, caller, requestCode, null);
            }
        }

        internal void ShowExternal(string text, Activity caller, int requestCode, Action onBack)
        {
            var below = Activity;
            _stack.Add(new External { Text = text, Caller = caller, RequestCode = requestCode, OnBack = onBack });
            Cover(below);
        }

        /// <summary>
        /// The new activity is created, started and resumed inside this call, before the caller's
        /// code after StartActivity runs; on Android, startActivity returns first and the lifecycle
        /// calls come later from the main looper.
        /// </summary>
        private void Launch(Activity activity, Intent intent)
        {
            var below = Activity;
            activity.Intent = intent;
            if (below?.Resumed == true)
            {
                below.Resumed = false;
                below.OnPause();
            }
            _stack.Add(activity);
            activity.OnCreate(null);
            if (!activity.IsFinishing)
            {
                Uncover(activity);
                if (Top != activity)
                {
                    Cover(activity);
                }
            }
            if (Top != below)
            {
                Cover(below);
            }
        }

        /// <summary>
        /// Finishing pauses, stops and destroys the activity at once, inside the call; Android's
        /// finish only marks the activity and runs onPause, onStop and onDestroy later on the main
        /// thread.
        /// </summary>
        internal void Finish(Activity activity)
        {
            if (activity.IsFinishing)
            {
                return;
            }
            var wasTop = Top == activity;
            activity.IsFinishing = true;
            _stack.Remove(activity);
            Cover(activity);
            activity.OnDestroy();
            Dialogs.RemoveAll(d => d.Owner == activity);
            if (wasTop)
            {
                Uncover(Activity);
            }
        }

        private static void Cover(Activity activity)
        {
            if (activity?.Resumed == true)
            {
                activity.Resumed = false;
                activity.OnPause();
            }
            if (activity?.Started == true)
            {
                activity.Started = false;
                activity.OnStop();
            }
        }

        private static void Uncover(Activity activity)
        {
            if (activity?.Started == false)
            {
                activity.Started = true;
                activity.OnStart();
            }
            if (activity?.Resumed == false)
            {
                activity.Resumed = true;
                activity.OnResume();
            }
        }

        private void Ask(Activity owner, string title, string message, string yes, string no, Action<bool> answer)
        {
            var dialog = new Dialog(owner) { Title = title, Message = message, Cancelable = false };
            dialog.Buttons.Add((yes, (int)DialogButtonType.Positive, (s, e) => answer(true)));
            dialog.Buttons.Add((no, (int)DialogButtonType.Negative, (s, e) => answer(false)));
            dialog.Show();
        }

        /// <summary>
        /// One dialog covers all the permissions asked, with text about storage whatever they are,
        /// and it is shown even for permissions already granted; Android asks per permission group
        /// and reports permissions already granted without a dialog.
        /// </summary>
        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            Ask(activity, $"Allow {Installed[PackageName]} to access photos, media and files on your device?", null, "Allow", "Deny", allow =>
            {
                if (allow)
                {
                    Granted.UnionWith(permissions);
                }
                activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray());
            });
        #endregion

        #region Services
        /// <summary>
        /// Each call makes and creates a new service instance for the push or token event, kept
        /// apart from _services, so StopService and the binding bookkeeping never see it.
        /// </summary>
        private Service MakeService(string action)
        {
            var type = Assemblies[1].GetTypes().First(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));
            var service = (Service)Activator.CreateInstance(type);
            service.OnCreate();
            return service;
        }

        private Service GetService(Intent intent)
        {
            if (!_services.TryGetValue(intent.Component.Type, out var service))
            {
                service = _services[intent.Component.Type] = (Service)Activator.CreateInstance(intent.Component.Type);
                service.OnCreate();
            }
            return service;
        }

        internal ComponentName StartService(Intent intent)
        {
            var service = GetService(intent);
            service.Running = true;
            // The start id is always 1 and onStartCommand runs within this call; Android gives
            // each start request a new, increasing id and delivers it later on the main thread.
            service.OnStartCommand(intent, StartCommandFlags.None, 1);
            return intent.Component;
        }

        internal bool BindService(Intent intent, IServiceConnection connection)
        {
            var service = GetService(intent);
            service.Connections.Add(connection);
            // OnBind runs on every bind and the connection is told before this returns; Android
            // calls onBind once per intent, reuses the binder for later binds, and reports the
            // connection asynchronously on the main thread.
            connection.OnServiceConnected(intent.Component, service.OnBind(intent));
            return true;
        }

        internal void UnbindService(IServiceConnection connection)
        {
            // An unknown connection throws Java.Lang.Exception here, where Android throws
            // IllegalArgumentException with this message.
            var service = _services.Values.FirstOrDefault(s => s.Connections.Contains(connection)) ?? throw new Java.Lang.Exception("Service not registered");
            service.Connections.Remove(connection);
            Release(service);
        }

        internal bool StopService(Intent intent)
        {
            if (!_services.TryGetValue(intent.Component.Type, out var service))
            {
                return false;
            }
            service.Running = false;
            Release(service);
            return true;
        }

        private void Release(Service service)
        {
            if (!service.Running && service.Connections.Count == 0)
            {
                _services.Remove(service.GetType());
                service.OnDestroy();
            }
        }
        #endregion

        #region Screen
        /// <summary>
        /// The screen: the top activity's visible views with ids, or the other app on top; the
        /// open dialogs, the toasts since the last screen, the notifications and the VPN.
        /// </summary>
        public string Screen()
        {
            var screen = new StringBuilder(_crash);
            _crash = null;
            if (Top is External external)
            {
                screen.AppendLine("external: " + external.Text);
            }
            else if (Activity != null)
            {
                screen.AppendLine(Activity.GetType().Name);
                Print(Activity.Content, screen);
            }
            else
            {
                screen.AppendLine(Ended ? "app ended" : "home screen");
            }
            foreach (var dialog in Dialogs.Where(d => d.Owner == Activity))
            {
                screen.AppendLine(dialog.Describe());
            }
            foreach (var toast in Toasts)
            {
                screen.AppendLine("toast: " + toast);
            }
            Toasts.Clear();
            for (var i = 0; i < Notifications.Count; i++)
            {
                screen.AppendLine($"notification {i + 1} ({Notifications[i].ChannelId}): {Notifications[i].Title} | {Notifications[i].Text}");
            }
            if (Vpn != null)
            {
                screen.AppendLine($"VPN {Vpn.Session}: " + (Vpn.Apps.Count == 0 ? "no app routed" : string.Join(", ", Vpn.Apps) + " without internet"));
            }
            return screen.ToString();
        }

        private void Print(View view, StringBuilder screen)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return;
            }
            if (view.Id != -1)
            {
                var text = View.ContentOf(view, false);
                screen.AppendLine("  " + ResourceNames[view.Id].Substring(3) + (text == "" ? "" : text.StartsWith("\n") ? ":" + text : ": " + text) + (view.Enabled ? "" : " (disabled)"));
            }
            foreach (var child in view.Shown)
            {
                Print(child, screen);
            }
        }
        #endregion
    }
}
