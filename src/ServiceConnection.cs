using Android.Content;
using Android.OS;

namespace PauseIt
{
    /// <summary>
    /// Keeps LocalVPNService bound; nothing reads what it is handed.
    /// </summary>
    public class ServiceConnection : Java.Lang.Object, IServiceConnection
    {
        public void OnServiceConnected(ComponentName name, IBinder service)
        {
        }

        public void OnServiceDisconnected(ComponentName name)
        {
        }
    }
}
