using System.Globalization;

namespace GalveLix.Interfaces
{
  /// <summary>
  /// The device's language, implemented by each platform.
  /// </summary>
  public interface ILocalize
  {
    CultureInfo GetCurrentCultureInfo();

    void SetLocale(CultureInfo culture);
  }
}
