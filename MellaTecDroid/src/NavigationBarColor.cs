using GalveLix.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(MellaTec.Droid.NavigationBarColor))]

namespace MellaTec.Droid
{
    /// <summary>
    /// Colours the status bar of the app's activity.
    /// </summary>
    public class NavigationBarColor : INavigationBarColor
    {
        public void SetStatusBarColor(Color color)
        {
            ((Android.App.Activity)Forms.Context).Window.SetStatusBarColor(color.ToAndroid());
        }
    }
}
