// Stand-in for the UXDivers.Artina.Shared library (Grial UI kit, not served here): only the members the app calls.
// A XAML markup extension giving one of four doubles by device idiom (phone or tablet) and orientation.
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UXDivers.Artina.Shared
{
    public class OnOrientationDouble : IMarkupExtension<double>
    {
        public double PortraitPhone { get; set; }

        public double LandscapePhone { get; set; }

        public double PortraitTablet { get; set; }

        public double LandscapeTablet { get; set; }

        public double ProvideValue(IServiceProvider serviceProvider)
        {
            bool tablet = Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop;
            bool landscape = IsLandscape();
            if (tablet)
            {
                return landscape ? LandscapeTablet : PortraitTablet;
            }
            return landscape ? LandscapePhone : PortraitPhone;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        /// <summary>Landscape when the main page is laid out wider than high; portrait when unknown.</summary>
        internal static bool IsLandscape()
        {
            var page = Application.Current?.MainPage;
            return page != null && page.Width > 0 && page.Height > 0 && page.Width > page.Height;
        }
    }
}
