// Stand-in for Xamarin.Firebase (FirebaseApp), Plugin.FirebasePushNotification's Android manager, Google Play
// services' availability check and Crashlytics. No Google services: a token is made up, messages come from the device.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Util;

namespace Firebase
{
    public class FirebaseApp
    {
        static readonly ConditionalWeakTable<Context, List<FirebaseApp>> apps = new ConditionalWeakTable<Context, List<FirebaseApp>>();

        public string Name { get; private set; }

        /// <summary>
        /// Unlike Firebase, which gives null when it cannot read a configuration, the first call
        /// for each application context always creates a default app.
        /// </summary>
        public static FirebaseApp InitializeApp(Context context)
        {
            var list = GetAppList(context);
            lock (list)
            {
                if (list.Count == 0)
                {
                    list.Add(new FirebaseApp { Name = "[DEFAULT]" });
                    Log.Info("FirebaseApp", "Device unlocked: initializing all Firebase APIs for app [DEFAULT]");
                }
                return list[0];
            }
        }

        public static IList<FirebaseApp> GetApps(Context context)
        {
            var list = GetAppList(context);
            lock (list)
            {
                return list.ToArray();
            }
        }

        static List<FirebaseApp> GetAppList(Context context) => apps.GetValue(context.ApplicationContext, c => new List<FirebaseApp>());
    }
}

namespace Plugin.FirebasePushNotification
{
    public static class FirebasePushNotificationManager
    {
        /// <summary>
        /// The token is random, not issued by Firebase, and resetToken and
        /// createDefaultNotificationChannel are ignored, so no notification channel is made.
        /// </summary>
        public static void Initialize(Context context, bool resetToken, bool createDefaultNotificationChannel = true, bool autoRegistration = true)
        {
            if (autoRegistration)
            {
                var bytes = new byte[105];
                new Random().NextBytes(bytes);
                var token = Guid.NewGuid().ToString("N").Substring(0, 11) + ":APA91b" + Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_').TrimEnd('=');
                ((PushNotificationStandIn)CrossFirebasePushNotification.Current).RegisterToken(token);
            }
        }

        public static void ProcessIntent(Activity activity, Intent intent, bool debug = false)
        {
            var extras = intent?.Extras;
            if (extras == null)
            {
                return;
            }
            var data = new Dictionary<string, object>();
            foreach (var key in extras.KeySet())
            {
                data[key] = extras.Get(key);
            }
            ((PushNotificationStandIn)CrossFirebasePushNotification.Current).OpenNotification(data);
        }
    }
}

namespace Android.Gms.Common
{
    public class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>
        /// Always reports Success, without checking the device as Google Play services does.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;
        public bool IsUserResolvableError(int errorCode) => errorCode != ConnectionResult.Success;
        public string GetErrorString(int errorCode) => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";
    }
}

namespace Crashlytics
{
    public static class Crashlytics
    {
        static bool subscribed;

        public static void HandleManagedExceptions(bool displayStackTrace = false)
        {
            lock (typeof(Crashlytics))
            {
                if (subscribed)
                {
                    return;
                }
                subscribed = true;
            }
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Log.Error("Crashlytics", "Unhandled exception: " + e.ExceptionObject);
            TaskScheduler.UnobservedTaskException += (s, e) => Log.Error("Crashlytics", "Unobserved task exception: " + e.Exception);
        }
    }
}
