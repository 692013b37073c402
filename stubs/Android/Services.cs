// Stand-ins for Google Mobile Ads (no ad network: every request fills with a blank ad), Firebase
// (a small working replacement of the database and messaging servers, kept by the Device), and
// the CurrentActivity and InAppBilling plugins (nothing is ever paid). Only the members that the
// app calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Gms.Ads
{
    /// <summary>
    /// Imitates the ad, Firebase and plugin APIs on top of the Device: ad loads are posted to the
    /// Device and never fail, and database listeners read the Device's Database and register in its
    /// Listeners list.
    /// </summary>
    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdFailedToLoad(int errorCode)
        {
        }

        public virtual void OnAdClosed()
        {
        }
    }

    public class AdRequest : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The device id is ignored here, while the Google Mobile Ads builder records it so
            /// that the device gets test ads.
            /// </summary>
            public Builder AddTestDevice(string deviceId) => this;

            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdView : ViewGroup
    {
        private bool _loaded;

        public AdView(Context context) : base(context)
        {
        }

        public AdListener AdListener { get; set; }

        public void LoadAd(AdRequest request) => Context.Device.Post(() =>
        {
            _loaded = true;
            AdListener?.OnAdLoaded();
        });

        public void Destroy() => _loaded = false;

        internal override string Content => _loaded ? "ad" : null;
    }

    /// <summary>
    /// Shown as an ad screen that back closes; once shown it is no longer loaded.
    /// </summary>
    public class InterstitialAd : Java.Lang.Object
    {
        private readonly Context _context;

        public InterstitialAd(Context context)
        {
            _context = context;
        }

        public string AdUnitId { get; set; }

        public AdListener AdListener { get; set; }

        public bool IsLoaded { get; private set; }

        public bool IsLoading { get; private set; }

        public void LoadAd(AdRequest request)
        {
            IsLoading = true;
            _context.Device.Post(() =>
            {
                IsLoading = false;
                IsLoaded = true;
                AdListener?.OnAdLoaded();
            });
        }

        public void Show()
        {
            if (IsLoaded)
            {
                IsLoaded = false;
                _context.Device.ShowExternal("Ad " + AdUnitId, null, -1, () => AdListener?.OnAdClosed());
            }
        }
    }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        internal Device Device;

        public static FirebaseApp InitializeApp(Context context) => new FirebaseApp { Device = context.Device };
    }
}

namespace Firebase.Database
{
    public class DatabaseError : Java.Lang.Object
    {
    }

    public class DataSnapshot : Java.Lang.Object
    {
        internal DataSnapshot(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public object Value { get; }
    }

    public interface IChildEventListener
    {
        void OnCancelled(DatabaseError error);

        void OnChildAdded(DataSnapshot snapshot, string previousChildName);

        void OnChildChanged(DataSnapshot snapshot, string previousChildName);

        void OnChildMoved(DataSnapshot snapshot, string previousChildName);

        void OnChildRemoved(DataSnapshot snapshot);
    }

    public class FirebaseDatabase : Java.Lang.Object
    {
        private Device _device;

        public static FirebaseDatabase GetInstance(FirebaseApp app) => new FirebaseDatabase { _device = app.Device };

        /// <summary>
        /// Does nothing in this stub, whereas Firebase turns on local disk persistence.
        /// </summary>
        public void SetPersistenceEnabled(bool enabled)
        {
        }

        public DatabaseReference GetReference(string path) => new DatabaseReference(_device, path);
    }

    public class Query : Java.Lang.Object
    {
        internal readonly Device Device;
        internal readonly string Path;

        internal Query(Device device, string path)
        {
            Device = device;
            Path = path;
        }

        /// <summary>
        /// Keeps no ordering of its own; the listener always gets children in ordinal key order,
        /// whether or not this was called.
        /// </summary>
        public Query OrderByKey() => new Query(Device, Path);

        /// <summary>
        /// Hands the listener each child in key order, then each child as it is set.
        /// </summary>
        public IChildEventListener AddChildEventListener(IChildEventListener listener)
        {
            Device.Listeners.Add((Path, listener));
            if (Device.Database[Path] is JsonObject node)
            {
                foreach (var child in node.OrderBy(c => c.Key, StringComparer.Ordinal))
                {
                    // Values reach the listener as strings from JsonNode.ToString, unlike
                    // Firebase, which hands back the Java object (map, number, string or boolean).
                    listener.OnChildAdded(new DataSnapshot(child.Key, child.Value?.ToString()), null);
                }
            }
            return listener;
        }
    }

    public class DatabaseReference : Query
    {
        internal DatabaseReference(Device device, string path) : base(device, path)
        {
        }

        public void KeepSynced(bool keepSynced)
        {
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance => new FirebaseInstanceId();

        public string Token => Device.Current.Token;
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }

        public override IBinder OnBind(Intent intent) => null;
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        private readonly Notification _notification;

        internal RemoteMessage(Notification notification, IDictionary<string, string> data)
        {
            _notification = notification;
            Data = data;
        }

        public IDictionary<string, string> Data { get; }

        public Notification GetNotification() => _notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }

            public string Body { get; }
        }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public override IBinder OnBind(Intent intent) => null;
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public class CrossCurrentActivity : ICurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CrossCurrentActivity();

        public Activity Activity { get; set; }
    }
}

namespace Plugin.InAppBilling
{
    public static class InAppBillingImplementation
    {
        /// <summary>
        /// Nothing is ever paid, so no result holds a purchase.
        /// </summary>
        public static void HandleActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }
    }
}
