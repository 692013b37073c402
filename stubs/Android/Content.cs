// Stand-in for Mono.Android's Android.Content part (with PM and Res): only the members that the
// app calls. A context reaches the phone through its Device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    [Flags]
    public enum Bind
    {
        None = 0
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        MultipleTask = 0x08000000,
        NoHistory = 0x40000000,
        NewDocument = 0x00080000
    }

    public class Context : Java.Lang.Object
    {
        public const string WifiService = "wifi";
        public const string TelephonyService = "phone";
        public const string NotificationService = "notification";
        public const string ActivityService = "activity";

        internal Device Device = Device.Current;

        public virtual string PackageName => Device.PackageName;

        public Context ApplicationContext => Device.Application;

        public Resources Resources => new Resources(Device);

        public AssetManager Assets => new AssetManager(Device);

        public PackageManager PackageManager => new PackageManager(Device);

        public string GetString(int resId) => Resources.GetString(resId);

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case WifiService:
                    return new Net.Wifi.WifiManager();
                case TelephonyService:
                    return new Telephony.TelephonyManager(Device);
                case NotificationService:
                    return new App.NotificationManager(Device);
                default:
                    // Any other name gives a new ActivityManager here, whereas Android returns
                    // null for a name it does not know.
                    return new App.ActivityManager();
            }
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => new SharedPreferences(Path.Combine(Device.Dir, name + ".json"));

        public virtual void StartActivity(Intent intent) => Device.StartActivity(intent, null, -1);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        public ComponentName StartService(Intent service) => Device.StartService(service);

        public bool StopService(Intent name) => Device.StopService(name);

        public bool BindService(Intent service, IServiceConnection conn, Bind flags) => Device.BindService(service, conn);

        public void UnbindService(IServiceConnection conn) => Device.UnbindService(conn);
    }

    public class ContextWrapper : Context
    {
        public Context BaseContext => Device.Application;
    }

    public class ComponentName : Java.Lang.Object
    {
        internal readonly Type Type;

        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        internal ComponentName(Context context, Type type) : this(context.PackageName, type.FullName)
        {
            Type = type;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        internal readonly Dictionary<string, object> Extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action, Net.Uri uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext, type);
        }

        public string Action { get; set; }

        public Net.Uri Data { get; private set; }

        public string Package { get; private set; }

        public string Type { get; set; }

        public ComponentName Component { get; private set; }

        public Intent SetData(Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        /// <summary>
        /// Categories are dropped here, unlike Android, where an intent's categories take part in
        /// matching activities.
        /// </summary>
        public Intent AddCategory(string category) => this;

        /// <summary>
        /// Flags are ignored here, while on Android they shape the launch, for instance NewTask
        /// starting the activity in a new task.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) => this;

        /// <summary>
        /// Also ignored here, whereas Android replaces the intent's flags with these.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags) => this;

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => Extras.TryGetValue(name, out var value) ? value as string : null;

        public ComponentName ResolveActivity(PackageManager pm) => pm.Resolve(this);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }
    }

    public class ActivityNotFoundException : Java.Lang.Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);

        void OnServiceDisconnected(ComponentName name);
    }

    public interface IDialogInterface
    {
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);

        string GetString(string key, string defValue);

        int GetInt(string key, int defValue);

        bool GetBoolean(string key, bool defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor Remove(string key);

        bool Commit();
    }

    /// <summary>
    /// One JSON file a name in the Device's folder, so values survive a restart.
    /// </summary>
    internal class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _values;

        public SharedPreferences(string path)
        {
            _path = path;
            _values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        public bool Contains(string key) => _values.ContainsKey(key);

        public string GetString(string key, string defValue) => _values.TryGetValue(key, out var value) ? value : defValue;

        /// <summary>
        /// Values are kept as strings, so a key written with PutBoolean makes GetInt throw a
        /// FormatException here, where Android throws a ClassCastException.
        /// </summary>
        public int GetInt(string key, int defValue) => Contains(key) ? int.Parse(_values[key]) : defValue;

        public bool GetBoolean(string key, bool defValue) => Contains(key) ? bool.Parse(_values[key]) : defValue;

        /// <summary>
        /// Edit returns this same object, so puts change what later reads see even before Commit,
        /// unlike Android, where an editor's changes stay hidden until commit or apply.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;

        public ISharedPreferencesEditor PutString(string key, string value)
        {
            _values[key] = value;
            return this;
        }

        public ISharedPreferencesEditor PutInt(string key, int value) => PutString(key, value.ToString());

        public ISharedPreferencesEditor PutBoolean(string key, bool value) => PutString(key, value.ToString());

        public ISharedPreferencesEditor Remove(string key)
        {
            _values.Remove(key);
            return this;
        }

        public bool Commit()
        {
            File.WriteAllText(_path, JsonSerializer.Serialize(_values));
            return true;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleInstance = 3
    }

    [Flags]
    public enum PackageInfoFlags
    {
        None = 0
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }

        public string VersionName { get; internal set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
    }

    public class ActivityInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }

        public string TaskAffinity { get; internal set; }

        public ApplicationInfo ApplicationInfo { get; internal set; }
    }

    public class ResolveInfo : Java.Lang.Object
    {
        public ActivityInfo ActivityInfo { get; internal set; }
    }

    /// <summary>
    /// Answers from the Device's installed apps.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        private readonly Device _device;

        internal PackageManager(Device device)
        {
            _device = device;
        }

        /// <summary>
        /// Any package name gets a PackageInfo here, carrying the Device's version, whereas Android
        /// throws NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            new PackageInfo { PackageName = packageName, VersionName = _device.VersionName };

        public IList<PackageInfo> GetInstalledPackages(PackageInfoFlags flags) =>
            _device.Installed.Keys.Select(name => new PackageInfo { PackageName = name }).ToList();

        /// <summary>
        /// The intent is ignored and every installed package counts as a match, whereas Android
        /// returns only activities whose filters match the intent.
        /// </summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            _device.Installed.Keys.Select(name => new ResolveInfo
            {
                ActivityInfo = new ActivityInfo { PackageName = name, TaskAffinity = name, ApplicationInfo = new ApplicationInfo { PackageName = name } }
            }).ToList();

        public Graphics.Drawables.Drawable GetApplicationIcon(string packageName)
        {
            if (!_device.Installed.ContainsKey(packageName))
            {
                throw new NameNotFoundException(packageName);
            }
            return new Graphics.Drawables.Drawable { Source = "icon of " + packageName };
        }

        public string GetApplicationLabel(ApplicationInfo info) => _device.Installed[info.PackageName];

        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (!_device.Installed.ContainsKey(packageName))
            {
                return null;
            }
            return new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetPackage(packageName);
        }

        /// <summary>
        /// http and https go to the browser, market: to the store, a set package to that package,
        /// when installed; the app's own activities resolve to the app.
        /// </summary>
        internal ComponentName Resolve(Intent intent)
        {
            if (intent.Component != null || intent.Action == Intent.ActionChooser)
            {
                return intent.Component ?? new ComponentName("android", "ChooserActivity");
            }
            var scheme = intent.Data?.Scheme;
            var package = intent.Package ?? (scheme == "http" || scheme == "https" ? "com.android.chrome" : scheme == "market" ? "com.android.vending" : null);
            return package != null && _device.Installed.ContainsKey(package) ? new ComponentName(package, _device.Installed[package]) : null;
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// Reads the app's resources from the build output, finding names through its Resource class.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        private readonly Device _device;

        internal Resources(Device device)
        {
            _device = device;
        }

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        internal string Name(int id) => _device.ResourceNames[id];

        internal string FilePath(int id)
        {
            var name = Name(id).Split('/');
            var folder = Path.Combine(_device.Output, "Resources", name[0] == "dimen" ? "values" : name[0]);
            return Directory.GetFiles(folder).First(f => Path.GetFileNameWithoutExtension(f) == name[1]);
        }

        internal string Value(string type, string name) =>
            Directory.GetFiles(Path.Combine(_device.Output, "Resources", "values"))
                .SelectMany(f => XDocument.Load(f).Root.Elements(type))
                .First(e => (string)e.Attribute("name") == name).Value;

        public string GetString(int id) => Value("string", Name(id).Split('/')[1]);

        public float GetDimension(int id)
        {
            var value = Value("dimen", Name(id).Split('/')[1]);
            // Every unit is read as dp and multiplied by Density here, whereas Android leaves px
            // unchanged and scales sp by the scaled density.
            return float.Parse(new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray())) * DisplayMetrics.Density;
        }
    }

    public class AssetManager : Java.Lang.Object
    {
        private readonly Device _device;

        internal AssetManager(Device device)
        {
            _device = device;
        }

        public Stream Open(string fileName) => File.OpenRead(Path.Combine(_device.Output, "Assets", fileName));
    }
}
