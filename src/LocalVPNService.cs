using System.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;

namespace PauseIt
{
    /// <summary>
    /// Routes the chat app into a VPN interface that nothing reads, so that app has no internet
    /// while the others keep theirs.
    /// </summary>
    [Service(Permission = "android.permission.BIND_VPN_SERVICE")]
    [IntentFilter(new[] { "android.net.VpnService" })]
    public class LocalVPNService : VpnService
    {
        private ParcelFileDescriptor _vpnInterface;

        /// <summary>
        /// Sets the interface up once; with no matching package installed there is no VPN.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (_vpnInterface == null)
            {
                var packages = PackageManager.GetInstalledPackages(0)
                    .Select(p => p.PackageName)
                    .Where(p => p.Contains(MainPageActivity.AppPackageName))
                    .ToList();
                if (packages.Any())
                {
                    var builder = new Builder(this)
                        .SetSession(GetString(Resource.String.ApplicationName))
                        .AddAddress("10.0.0.2", 32)
                        .AddRoute("0.0.0.0", 0);
                    foreach (var package in packages)
                    {
                        builder.AddAllowedApplication(package);
                    }
                    _vpnInterface = builder.Establish();
                }
            }
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            _vpnInterface?.Close();
            _vpnInterface = null;
        }
    }
}
