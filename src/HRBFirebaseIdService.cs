/*
 * Runs when Firebase reports a new instance-ID token: OnTokenRefresh reads the current token and
 * hands it through SendRegistrationToServer to SetToken, then writes a console line.
 */
using Android.App;

using Android.Util;
using Firebase.Iid;

namespace PauseIt
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT"})]
    public class HRBFirebaseIdService : FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            var refreshedToken = FirebaseInstanceId.Instance.Token;
            SendRegistrationToServer(refreshedToken);
        }

        private void SendRegistrationToServer(string token)
        {
            SetToken(token);
            System.Console.WriteLine("Token refreshed");
        }

        private void SetToken(string token)
        {

        }
    }
}
