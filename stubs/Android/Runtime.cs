// Stand-in for Mono.Android's runtime, OS, Util, Text, Graphics, Media, Net and Telephony parts:
// only the members that the app calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static bool Raise(Exception exception)
        {
            var args = new RaiseThrowableEventArgs(exception);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }

    public interface IBinder
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        O = 26,
        P = 28
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Fixed at API level 28, whatever the host; on a phone this is the running Android
            /// version.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>
        /// The pid is ignored and no process ends: the device is only marked as ended, which stops
        /// its queue from running.
        /// </summary>
        public static void KillProcess(int pid) => Device.Current.Ended = true;
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        /// <summary>
        /// Without the storage permission the app finds nothing there.
        /// </summary>
        public static Java.IO.File ExternalStorageDirectory =>
            new Java.IO.File(Device.Current.Granted.Contains(Manifest.Permission.ReadExternalStorage) ? Device.Current.Storage : Device.Current.Storage + "-denied");

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(Device.Current.Storage, type));
    }

    /// <summary>
    /// The VPN interface; closing it brings the VPN down.
    /// </summary>
    public class ParcelFileDescriptor : Java.Lang.Object
    {
        public void Close()
        {
            if (Device.Current.Vpn?.Interface == this)
            {
                Device.Current.Vpn = null;
            }
        }
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// Fixed at 1, so dp values come out as the same number of pixels; real devices report
        /// their own density.
        /// </summary>
        public float Density { get; } = 1;
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Dip ? value * metrics.Density : value;
    }
}

namespace Android.Text
{
    public interface ISpanned
    {
    }

    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
        ModeCompact = 63
    }

    public static class Html
    {
        private class Spanned : Java.Lang.Object, ISpanned
        {
            private readonly string _text;

            public Spanned(string text)
            {
                _text = text;
            }

            public override string ToString() => _text;
        }

        /// <summary>
        /// Keeps the text of the HTML, with its line breaks.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags = FromHtmlOptions.ModeLegacy)
        {
            var text = Regex.Replace(source, "<br\\s*/?>", "\n", RegexOptions.IgnoreCase);
            return new Spanned(System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")));
        }
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        internal string Source;

        public int Width { get; internal set; }

        public int Height { get; internal set; }

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();
        }

        public Config GetConfig() => Config.Argb8888;

        public static Bitmap CreateBitmap(int width, int height, Config config) =>
            new Bitmap { Source = "new", Width = width, Height = height };

        public override string ToString() => Source;
    }

    /// <summary>
    /// No decoder: a bitmap keeps its source, and a PNG's size from its header, divided by the
    /// sample size.
    /// </summary>
    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }

            public int InSampleSize { get; set; }

            public int OutWidth { get; internal set; }

            public int OutHeight { get; internal set; }
        }

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, new Options());

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            using (var stream = File.OpenRead(pathName))
            {
                var header = new byte[24];
                if (stream.Read(header, 0, 24) == 24 && header[1] == 'P' && header[2] == 'N' && header[3] == 'G')
                {
                    opts.OutWidth = header[18] << 8 | header[19];
                    opts.OutHeight = header[22] << 8 | header[23];
                }
            }
            var sample = Math.Max(1, opts.InSampleSize);
            return opts.InJustDecodeBounds ? null : new Bitmap { Source = pathName, Width = opts.OutWidth / sample, Height = opts.OutHeight / sample };
        }

        public static Bitmap DecodeResource(Content.Res.Resources res, int id)
        {
            var bitmap = DecodeFile(res.FilePath(id));
            bitmap.Source = res.Name(id);
            return bitmap;
        }
    }

    public class Matrix : Java.Lang.Object
    {
    }

    public class Paint : Java.Lang.Object
    {
    }

    public class Canvas : Java.Lang.Object
    {
        /// <summary>
        /// The canvas ignores its bitmap and its drawing calls do nothing, unlike Android's, which
        /// paint onto that bitmap.
        /// </summary>
        public Canvas(Bitmap bitmap)
        {
        }

        public void DrawBitmap(Bitmap bitmap, Matrix matrix, Paint paint)
        {
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal string Source;

        public override string ToString() => Source;
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Source = bitmap?.ToString();
        }
    }
}

namespace Android.Media
{
    public enum ThumbnailKind
    {
        FullScreenKind = 2
    }

    public static class ThumbnailUtils
    {
        /// <summary>
        /// No decoder: no frame can be taken.
        /// </summary>
        public static Graphics.Bitmap CreateVideoThumbnail(string filePath, ThumbnailKind kind) => null;
    }

    public enum RingtoneType
    {
        Notification = 2
    }

    public static class RingtoneManager
    {
        public static Net.Uri GetDefaultUri(RingtoneType type) => Net.Uri.Parse("content://settings/system/notification_sound");
    }

    public interface IOnScanCompletedListener
    {
    }

    public static class MediaScannerConnection
    {
        /// <summary>
        /// Nothing is scanned and the callback is never called, unlike Android, which adds the
        /// files to the media store and reports each one to a given callback.
        /// </summary>
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public string Scheme => _text.Contains(':') ? _text.Substring(0, _text.IndexOf(':')) : null;

        public override string ToString() => _text;
    }

    /// <summary>
    /// The VPN: Prepare asks for consent until it was once given; Establish routes the named apps
    /// into the interface, where nothing forwards their packets.
    /// </summary>
    public class VpnService : App.Service
    {
        internal const string ConsentAction = "android.net.vpn.PREPARE";

        public static Intent Prepare(Context context) => context.Device.VpnConsent ? null : new Intent(ConsentAction);

        public override OS.IBinder OnBind(Intent intent) => null;

        public class Builder : Java.Lang.Object
        {
            private readonly VpnService _service;
            private readonly List<string> _apps = new List<string>();
            private string _session;

            public Builder(VpnService service)
            {
                _service = service;
            }

            public Builder SetSession(string session)
            {
                _session = session;
                return this;
            }

            /// <summary>
            /// The address and route are ignored and never checked; Android's builder throws on an
            /// invalid address or prefix length.
            /// </summary>
            public Builder AddAddress(string address, int prefixLength) => this;

            public Builder AddRoute(string address, int prefixLength) => this;

            public Builder AddAllowedApplication(string packageName)
            {
                _apps.Add(packageName);
                return this;
            }

            public OS.ParcelFileDescriptor Establish()
            {
                if (!_service.Device.VpnConsent)
                {
                    return null;
                }
                var vpn = new Device.VpnState(_session, _apps.ToList(), new OS.ParcelFileDescriptor());
                _service.Device.Vpn = vpn;
                return vpn.Interface;
            }
        }
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
        /// <summary>
        /// Always true, whatever the network.
        /// </summary>
        public bool IsWifiEnabled => true;
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        private readonly Device _device;

        internal TelephonyManager(Device device)
        {
            _device = device;
        }

        public string SimCountryIso => _device.SimCountry;

        // The hidden Java method that the app reaches through reflection.
        private bool getDataEnabled() => true;
    }
}

namespace Android.Webkit
{
    internal class Namespace
    {
    }
}

namespace Android.Provider
{
    internal class Namespace
    {
    }
}

namespace Android.Graphics.Pdf
{
    internal class Namespace
    {
    }
}

namespace Xamarin.Android.Net
{
    internal class Namespace
    {
    }
}
