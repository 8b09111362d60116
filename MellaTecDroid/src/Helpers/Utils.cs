/*
 * Android helpers: a Google Play services check and a pixel-to-dp conversion.
 */
using Android.Content;
using Android.Content.Res;
using Android.Gms.Common;

namespace MellaTec.Droid.Helpers
{
    public static class Utils
    {
        /// <summary>
        /// Push messages need Google Play services on the phone.
        /// </summary>
        public static bool IsPlayServicesAvailable(Context context)
        {
            // Any result other than Success, such as a services update being needed, counts as
            // unavailable.
            return GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context) == ConnectionResult.Success;
        }

        public static int ConvertPixelsToDp(Resources resources, int pixels)
        {
            // The pixels are divided by the screen density and truncated. At density 2.0, 300 px
            // gives 150 and 301 px also gives 150.
            return (int)(pixels / resources.DisplayMetrics.Density);
        }
    }
}
