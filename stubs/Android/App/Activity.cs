// Stand-in for Android.App (Mono.Android): the activity the launcher (the device) creates, its lifecycle and window.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    public class Activity : Context
    {
        ScreenOrientation requestedOrientation;

        public Activity()
        {
            // Each new Activity sets a fresh Application as Application.Context here. On Android,
            // the application object exists before any activity and stays the same.
            Application.Context = new Application(this);
            Window = new Window();
            Intent = new Intent();
        }

        public Intent Intent { get; set; }
        public Window Window { get; }
        public bool IsFinishing { get; private set; }

        public ScreenOrientation RequestedOrientation
        {
            get { return requestedOrientation; }
            set
            {
                requestedOrientation = value;
                Resources.Landscape = value == ScreenOrientation.Landscape || value == ScreenOrientation.SensorLandscape
                    || value == ScreenOrientation.ReverseLandscape || value == ScreenOrientation.UserLandscape;
                ConfigurationChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ConfigurationChanged;

        /// <summary>Nothing is drawn here, so the theme is not kept.</summary>
        public void SetTheme(int resId)
        {
        }

        public void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            Log.Info("ActivityManager", "Finishing " + GetType().FullName);
            Looper.MainLooper?.Post(() =>
            {
                OnPause();
                OnStop();
                OnDestroy();
            });
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }

        // Launcher hooks: what the system does to an activity.
        public void PerformCreate(Bundle savedInstanceState)
        {
            var attr = (ActivityAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute));
            if (attr != null)
            {
                RequestedOrientation = attr.ScreenOrientation;
            }
            OnCreate(savedInstanceState);
        }

        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public class Application : Context
    {
        internal Application(Activity launched)
        {
            PackageFolder = System.IO.Path.GetDirectoryName(launched.GetType().Assembly.Location);
        }

        public static Context Context { get; internal set; }
    }
}
