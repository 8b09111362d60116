using System.Diagnostics;
using System.Globalization;

namespace GalveLix.Helpers
{
  /// <summary>
  /// Facts about the running app, written to the debug log.
  /// </summary>
  public static class Logger
  {
    public static void SetAppLanguage(CultureInfo culture)
    {
      Debug.WriteLine("App language: " + culture?.Name);
    }
  }
}
