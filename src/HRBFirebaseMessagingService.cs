/*
 * Turns each incoming Firebase Cloud Messaging message into a local notification on the channel
 * that ApplicationStart creates, taking its title and text from the message's notification part.
 * When the data payload holds a "Url" entry, tapping the notification opens that address, after
 * SplashActivity.GetUrl has processed it, in whatever app handles a view intent.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V4.App;
using Android.Util;
using Firebase.Messaging;
using System;
using System.Collections.Generic;

namespace PauseIt
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class HRBFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            // Data-only messages have no notification part, so notification is null and the
            // notification goes out without a title or text.
            SendNotification(message.GetNotification(), message.Data);
        }

        private void SendNotification(RemoteMessage.Notification notification, IDictionary<string, string> data)
        {
            Android.Net.Uri defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);

            // The channel id only takes effect on Android 8 and later, where the channel must
            // already exist for the notification to show.
            var notificationBuilder = new NotificationCompat.Builder(this, ApplicationStart.Channel_Id)
                .SetSmallIcon(Resource.Drawable.splash)
                .SetContentTitle(notification?.Title)
                .SetContentText(notification?.Body)
                .SetAutoCancel(true)
                .SetSound(defaultSoundUri);

            if (data.ContainsKey("Url"))
            {
                Intent intent = OpenNotificationUrl(data["Url"]);

                PendingIntent pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.UpdateCurrent);
                if (pendingIntent != null)
                {
                    notificationBuilder.SetContentIntent(pendingIntent);
                }
            }

            var notificationManager = NotificationManager.FromContext(this);
            var rnd = new Random();
            // A random id keeps each notification separate, so a new one usually does not replace
            // one still showing.
            notificationManager.Notify(rnd.Next(), notificationBuilder.Build());
        }

        // On Android 5 and later, looks through this app's tasks for a base intent from the fixed
        // package name and keeps the last match with NewTask set; with no match it returns an
        // empty Intent.
        private Intent getPreviousIntent()
        {
            Intent prevIntent = null;

            var am = (ActivityManager)GetSystemService(ActivityService);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                IList<ActivityManager.AppTask> tasks = am.AppTasks;
                if (tasks != null && tasks.Count > 0)
                {
                    foreach (var task in tasks)
                    {
                        if (task.TaskInfo.BaseIntent.Component.PackageName.Equals("com.whatsoff"))
                        {
                            prevIntent = task.TaskInfo.BaseIntent;
                            prevIntent.SetFlags(ActivityFlags.NewTask);
                        }
                    }
                }
            }

            if (prevIntent == null)
            {
                prevIntent = new Intent();
            }

            return prevIntent;
        }

        private Intent OpenNotificationUrl(string url)
        {
            // For a null or empty url this returns null instead of an intent.
            if (!string.IsNullOrEmpty(url))
            {
                url = SplashActivity.GetUrl(url);
                return new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
            }
            else
                return null;
        }
    }
}
