// Stand-in for Android.Content.Res.Resources (Mono.Android): the screen's metrics and the few system resources read.
using Android.Util;

namespace Android.Content.Res
{
    public class Resources
    {
        const int StatusBarHeightId = 0x01050000;
        readonly DisplayMetrics portrait;
        readonly int statusBarPixels;

        // The phone: 1080x1920 px at density 2.625 (411x731 dp), status bar 63 px. The device may set another screen.
        public static Resources System { get; set; } = new Resources(new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 2.625f }, 63);

        public Resources(DisplayMetrics portraitMetrics, int statusBarPixels)
        {
            portrait = portraitMetrics;
            this.statusBarPixels = statusBarPixels;
        }

        internal bool Landscape { get; set; }

        public DisplayMetrics DisplayMetrics => new DisplayMetrics
        {
            WidthPixels = Landscape ? portrait.HeightPixels : portrait.WidthPixels,
            HeightPixels = Landscape ? portrait.WidthPixels : portrait.HeightPixels,
            Density = portrait.Density
        };

        internal Resources Copy() => new Resources(portrait, statusBarPixels);

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // Only status_bar_height of type dimen in package android resolves here; every other
            // lookup gives 0, whereas Android resolves any defined resource.
            return name == "status_bar_height" && defType == "dimen" && defPackage == "android" ? StatusBarHeightId : 0;
        }

        public int GetDimensionPixelSize(int id)
        {
            if (id == StatusBarHeightId)
            {
                return statusBarPixels;
            }
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public class NotFoundException : global::System.Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}
