// Stand-in for the FFImageLoading.Forms library (not served here): only the members the app calls.
// Turns a XAML/code string into an ImageSource: an absolute http(s) address gives a UriImageSource,
// anything else a FileImageSource (a bundled image name).
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FFImageLoading.Forms
{
    [TypeConversion(typeof(ImageSource))]
    public class ImageSourceConverter : TypeConverter
    {
        public override bool CanConvertFrom(Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFromInvariantString(string value)
        {
            if (value == null)
            {
                return null;
            }
            var text = value.Trim();
            if (Uri.TryCreate(text, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return new UriImageSource { Uri = uri };
            }
            return new FileImageSource { File = text };
        }
    }
}
