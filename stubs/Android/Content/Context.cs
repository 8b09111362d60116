// Stand-in for Android.Content (Mono.Android): Context, Intent and the package manager (reads the shipped AndroidManifest.xml).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public class Context
    {
        Resources resources;
        PackageManager packageManager;

        public virtual Resources Resources => resources ?? (resources = Resources.System.Copy());
        public virtual PackageManager PackageManager => packageManager ?? (packageManager = new PackageManager(ApplicationPackageFolder));
        /// <summary>
        /// With no manifest found, this stub gives an empty package name. Android always knows the
        /// app's package name.
        /// </summary>
        public virtual string PackageName => PackageManager.Manifest?.Root?.Attribute("package")?.Value ?? "";
        public Context ApplicationContext => Android.App.Application.Context ?? this;

        internal string PackageFolder { get; set; }
        string ApplicationPackageFolder => PackageFolder ?? (Android.App.Application.Context as Context)?.PackageFolder
            ?? Path.GetDirectoryName(GetType().Assembly.Location);
    }

    public class Intent
    {
        Bundle extras;

        public Intent() { }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; set; }

        public Bundle Extras => extras == null || extras.IsEmpty ? null : extras;

        public Intent PutExtra(string name, string value)
        {
            (extras ?? (extras = new Bundle())).PutString(name, value);
            return this;
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Mcc = 0x1, Mnc = 0x2, Locale = 0x4, Touchscreen = 0x8, Keyboard = 0x10, KeyboardHidden = 0x20, Navigation = 0x40,
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800,
        LayoutDirection = 0x2000, FontScale = 0x40000000
    }

    public enum ScreenOrientation
    {
        Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5, SensorLandscape = 6,
        SensorPortrait = 7, ReverseLandscape = 8, ReversePortrait = 9, FullSensor = 10, UserLandscape = 11, UserPortrait = 12,
        FullUser = 13, Locked = 14
    }

    public enum LaunchMode
    {
        Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3
    }

    [Flags]
    public enum PackageInfoFlags
    {
        None = 0
    }

    public class PackageInfo
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
    }

    public class PackageManager
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        readonly string folder;
        XDocument manifest;

        internal PackageManager(string folder)
        {
            this.folder = folder;
        }

        internal XDocument Manifest
        {
            get
            {
                if (manifest == null)
                {
                    var path = new[] { "AndroidManifest.xml", Path.Combine("Properties", "AndroidManifest.xml") }
                        .Select(p => Path.Combine(folder ?? "", p)).FirstOrDefault(File.Exists);
                    manifest = path == null ? null : XDocument.Load(path);
                }
                return manifest;
            }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var root = Manifest?.Root;
            // Only the package named in the shipped manifest is known here, and any other name
            // throws NameNotFoundException. Android would look the name up among all installed
            // packages.
            if (root == null || (root.Attribute("package")?.Value ?? "") != (packageName ?? ""))
            {
                throw new NameNotFoundException(packageName);
            }
            return new PackageInfo { PackageName = packageName, VersionName = root.Attribute(AndroidNs + "versionName")?.Value };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}
