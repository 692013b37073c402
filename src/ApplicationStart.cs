using Android.App;
using Android.Runtime;
using System;
using Firebase;
using Android.OS;
using Android.Content;
using Plugin.CurrentActivity;

namespace PauseIt
{
    [Application(Label = "@string/ApplicationName", Icon = "@drawable/icon", Theme = "@style/MyMaterialTheme")]
    public class ApplicationStart : Application
    {
        public const string Channel_Id = "pauseit.notification.channel";

        public static ApplicationStart Current { get; private set; }

        public ApplicationStart(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
            Current = this;
        }

        public override void OnCreate()
        {
            FirebaseDBContext.Initialize(FirebaseApp.InitializeApp(this));
            RegisterErrorHandler();
            base.OnCreate();
        }

        public void RegisterErrorHandler()
        {
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentOnUnhandledExceptionRaiser;
#if !DEBUG
			AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
#endif
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }

        private void AndroidEnvironmentOnUnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            Console.WriteLine(e.Exception);
            e.Handled = true;
        }

        public void CreateNotificationChannel()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                if (AppPreferences.Instance.AppOneFirstTime)
                {
                    var channelName = "General";
                    var channelDescription = "Get notifications respective of app";
                    var channel = new NotificationChannel(Channel_Id, channelName, NotificationImportance.High)
                    {
                        Description = channelDescription
                    };

                    var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                    notificationManager.CreateNotificationChannel(channel);
                    AppPreferences.Instance.AppOneFirstTime = false;
                }
            }
        }
    }
}
