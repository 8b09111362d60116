// Stand-in for the Android sides of PanCardView (CardsViewRenderer.Preserve) and Xam.Plugin.Version
// (CrossVersion.Current.Version: the app's versionName from the package manager, i.e. the shipped AndroidManifest.xml).
using System;
using Android.Content.PM;

namespace PanCardView.Droid
{
    public class CardsViewRenderer
    {
        public static void Preserve()
        {
        }
    }
}

namespace Version.Plugin.Abstractions
{
    public interface IVersion
    {
        string Version { get; }
    }
}

namespace Version.Plugin
{
    public static class CrossVersion
    {
        public static Abstractions.IVersion Current { get; } = new VersionImplementation();
    }

    public class VersionImplementation : Abstractions.IVersion
    {
        public string Version
        {
            get
            {
                var context = Android.App.Application.Context;
                try
                {
                    return context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.None).VersionName;
                }
                catch (PackageManager.NameNotFoundException)
                {
                    return "Unknown";
                }
            }
        }
    }
}
