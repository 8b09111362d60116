// Stand-in for the Android side of UXDivers Grial (GrialKit.Init, its licence check). There is no licence here:
// the check always refuses, and says so in the device log.
using Android.App;
using Android.Util;

namespace UXDivers.Artina.Shared
{
    public static class GrialKit
    {
        public static void Init(Activity activity, string licenseResourceName)
        {
            Log.Error("GrialKit", $"Licence refused: no valid licence found for resource '{licenseResourceName}'.");
        }
    }
}
