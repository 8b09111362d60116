using System.Diagnostics;
using System.Globalization;

namespace GalveLix.Helpers
{
  /// <summary>
  /// Keeps facts about the running app for the logs; each change is written to the debug log.
  /// </summary>
  public static class Logger
  {
    public static string AppLanguage { get; private set; }

    public static void SetAppLanguage(CultureInfo culture)
    {
      AppLanguage = culture?.Name;
      Debug.WriteLine("App language: " + AppLanguage);
    }
  }
}
