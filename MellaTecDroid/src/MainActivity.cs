/*
 * Starts the Xamarin.Forms app on Android. Before base.OnCreate it sets the tab and toolbar
 * layouts, initializes the UI libraries, and stores screen measurements in static properties on
 * the shared App. After that it loads the App, subscribes to two messages that change the
 * orientation lock, and starts Firebase push handling. Notification intents are processed both at
 * launch and in OnNewIntent, which receives later intents because the activity is SingleTop. Back
 * presses go through the popup library first.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Util;
using Android.Webkit;

using Firebase;
using Plugin.FirebasePushNotification;

using Crashlytics;

using FFImageLoading.Forms.Platform;

using Rg.Plugins.Popup;

using MellaTec.Droid.Helpers;

using Xamarin.Forms.Platform.Android;

namespace MellaTec.Droid
{
    [Activity(Label = "MellaTec", Theme = "@style/MyTheme.Splash", Icon = "@drawable/icon", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            // These are set before base.OnCreate so that they are in place when the base activity
            // builds its layout.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            InitLibs(bundle);

            InitMeasures();

            base.OnCreate(bundle);

            // The version is stored before the App instance is created.
            GalveLix.App.Version = Version.Plugin.CrossVersion.Current.Version;
          
            LoadApplication(new GalveLix.App());

            // The fullscreen media page sends these two messages: one removes the orientation
            // lock, the other restores the Portrait lock that the Activity attribute declares.
            Xamarin.Forms.MessagingCenter.Subscribe<GalveLix.Screens.WebFullscreenMediaPage>(this, "allowLandScapePortrait",
            (sender) =>
            {
                RequestedOrientation = ScreenOrientation.Unspecified;
            });

            Xamarin.Forms.MessagingCenter.Subscribe<GalveLix.Screens.WebFullscreenMediaPage>(this, "preventLandScape",
            (sender) =>
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            });

            InitFirebase();
        }

        public void InitLibs(Android.OS.Bundle bundle)
        {
            Xamarin.Forms.Forms.Init(this, bundle);

            // Forms.Init runs first, on its own. Parallel.Invoke then runs these delegates
            // concurrently, in no fixed order, and returns only after every one has finished.
            Parallel.Invoke(
            () => {

                CachedImageRenderer.Init();

            },
            () => {
                MellaTec.Droid.Renderers.CustomWebView.FormsWebViewRenderer.Initialize();
                // This handler runs for each WebView the renderer creates, so every page gets a
                // wide viewport and can play media without a user tap.
                MellaTec.Droid.Renderers.CustomWebView.FormsWebViewRenderer.OnControlChanged += (object sender, WebView webView) =>
                {
					webView.Settings.LoadWithOverviewMode = true;
                    webView.Settings.UseWideViewPort = true;
                    webView.Settings.SetPluginState(WebSettings.PluginState.On);
                    webView.Settings.MediaPlaybackRequiresUserGesture = false;
                };
            },
            () => {

                Popup.Init(this);

            },
            () => {

                UXDivers.Artina.Shared.GrialKit.Init(this, "MellaTec.Droid.GrialLicense");

            },
            () => {

              PanCardView.Droid.CardsViewRenderer.Preserve();

            },
            () => {
    			SetTheme(Resource.Style.MainTheme);
            },
            () => {
                Crashlytics.Crashlytics.HandleManagedExceptions(true);
            });
        }

		public override void OnBackPressed()
		{
			// The base handler is passed in so that the popup library can fall back to the normal
			// back behaviour.
			Popup.SendBackPressed(base.OnBackPressed);
		}

		public void InitFirebase()
        {
            // When Play Services are unavailable, Firebase and push setup are skipped entirely.
            if (Utils.IsPlayServicesAvailable(this))
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(delegate
                {
                    FirebaseApp.InitializeApp(this);

                    // The push manager is initialized only if a Firebase app was registered. The
                    // launch intent is then processed in case the app was opened from a
                    // notification.
                    if (FirebaseApp.GetApps(this).Count > 0)
                    {
                        FirebasePushNotificationManager.Initialize(this, false, true, true);
                        FirebasePushNotificationManager.ProcessIntent(this, Intent, debug: true);
                    }
                });
            }
    }

    public void InitMeasures()
        {
            var displayMetrics = Resources.DisplayMetrics;

            var width = Utils.ConvertPixelsToDp(Resources, displayMetrics.WidthPixels);
            var height = Utils.ConvertPixelsToDp(Resources, displayMetrics.HeightPixels);

            var ratio = Resources.DisplayMetrics.Density;
            // The status bar height is converted from pixels to dp and truncated by the int cast,
            // e.g. 72 px at density 3.0 gives 24.
            var statusBarHeight = (int)(Resources.GetDimensionPixelSize(Resources.GetIdentifier("status_bar_height", "dimen", "android")) / displayMetrics.Density);

            GalveLix.App.DisplayWidth = width;
            GalveLix.App.DisplayHeight = height;
            GalveLix.App.DensityRatio = ratio;
            GalveLix.App.StatusBarHeight = statusBarHeight;
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            try
            {
                // A failure here is logged and not rethrown, so a bad notification intent does not
                // crash the activity.
                FirebasePushNotificationManager.ProcessIntent(this, intent, debug: true);
            }
            catch (Exception exception)
            {
                Log.Error("MainActivity", "The notification could not be opened: " + exception);
            }
        }
   
    }
}
