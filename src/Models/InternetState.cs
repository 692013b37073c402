namespace PauseIt.Models
{
    /// <summary>
    /// The Wi-Fi and mobile-data state saved when the VPN starts.
    /// </summary>
    public class InternetState
    {
        public bool WifiEnabled { get; set; }

        public bool MobileDataEnabled { get; set; }
    }
}
