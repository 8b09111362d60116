using System.Globalization;
using System.Threading;
using GalveLix.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(MellaTec.Droid.Localize))]

namespace MellaTec.Droid
{
    /// <summary>
    /// The phone's language as a .NET culture; a language .NET does not know falls back to its
    /// language alone, then to English.
    /// </summary>
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var locale = Java.Util.Locale.Default;
            try
            {
                return new CultureInfo(locale.ToLanguageTag());
            }
            catch (CultureNotFoundException)
            {
                try
                {
                    return new CultureInfo(locale.Language);
                }
                catch (CultureNotFoundException)
                {
                    return new CultureInfo("en");
                }
            }
        }

        public void SetLocale(CultureInfo culture)
        {
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
        }
    }
}
