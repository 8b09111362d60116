/*
 * SetChosenBrand computes every brand-dependent static field from one BrandTheme, in an order that
 * matters. The app font's family, size and style are set first; category, document and intro
 * styles inherit from them, and video styles inherit from the document ones. Colours go through
 * SetColor, which parses one or more RGBA hex entries with FromStringToColorArray and uses a
 * built-in RGBA default when none parse. FromRgbaToArgb reorders the text into the ARGB form that
 * Color.FromHex reads. The fields are plain statics, so changing them raises no notification to
 * views.
 */
using GalveLix.Helpers.Controls;
using GalveLix.Models;
using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace GalveLix.Helpers
{
  /// <summary>
  /// The theme of the chosen brand. SetChosenBrand first restores the defaults below, then takes
  /// every value the brand's theme gives, so a brand that leaves a value out, or no brand at all,
  /// shows the default. The quiz colours and fonts are the same for every brand.
  /// </summary>
  public static class ThemeHelper
  {
    /// <summary>
    /// Colours that can be gradients also get an array below, and four of them keep their hex text
    /// as well.
    /// </summary>
    public static Color PrimaryColor, PrimaryDarkColor, AccentColor, BackgroundColor, BackgroundMenuColor, AppFontColor;
    public static Color CategoryBackgroundColor, CategoryFontColor, DocumentBackgroundColor, DocumentFontColor;
    /// <summary>
    /// A single colour yields a one-entry array, for which GetGradientModel gives null.
    /// </summary>
    public static Color[] BackgroundColors, BackgroundMenuColors, CategoryBackgroundColors, DocumentBackgroundColors;
    public static string AccentColorHex, AppFontColorHex, CategoryBackgroundColorHex, DocumentBackgroundColorHex;
    public static string BackgroundUrl, CategoryBackgroundUrl, DocumentBackgroundUrl, CategoryIconUrl, DocumentIconUrl, BrandLogo;
    public static string AppFontFamily, CategoryFontFamily, DocumentFontFamily;
    public static double AppFontSize, CategoryFontSize, DocumentFontSize;
    public static bool AppFontBold, AppFontItalic, AppFontUnderline;
    public static bool CategoryFontBold, CategoryFontItalic, CategoryFontUnderline;
    public static bool DocumentFontBold, DocumentFontItalic, DocumentFontUnderline;
    public static bool IntroFontBold, IntroFontItalic, IntroFontUnderline;
    public static bool VideoFontBold, VideoFontItalic, VideoFontUnderline;

    /// <summary>
    /// The quiz palette is fixed, and SetChosenBrand never changes it.
    /// </summary>
    public static readonly Color QuizPrimaryColor = Color.FromHex("#5B2A86");
    public static readonly Color QuizPrimaryDarkColor = Color.FromHex("#3B1A5A");
    public static readonly Color QuizDarkCrimsonColor = Color.FromHex("#8E1B3A");
    public static readonly Color QuizOutlineColor = Color.FromHex("#F2C94C");
    public static readonly Color QuizBackgroundColor = Color.FromHex("#F4F0FA");
    public static readonly Color QuizEntryColor = Color.FromHex("#FFFFFF");
    public static readonly Color QuizListBackgroundColor = Color.FromHex("#EDE6F6");
    public static readonly Color QuizPinkColor = Color.FromHex("#E85D9E");
    /// <summary>
    /// A null family leaves quiz labels and buttons in the platform's default font.
    /// </summary>
    public static readonly string QuizFont = null;
    public static readonly string QuizBoldFont = null;

    /// <summary>
    /// Starts from the brand stored in Settings, so a screen opened before any SetChosenBrand call
    /// still shows it; with no stored brand that is the default.
    /// </summary>
    static ThemeHelper()
    {
      // The first use of any ThemeHelper member reads the stored brand from Settings here.
      SetChosenBrand(Settings.ChosenBusinessUnitCountry);
    }

    public static void SetChosenBrand(BusinessUnitCountry brand)
    {
      // An empty BrandTheme makes every value below fall back, which is how no brand gets the
      // defaults.
      var theme = brand?.Theme ?? new BrandTheme();

      SetColor(theme.PrimaryColor, "#1F2937FF", out PrimaryColor, out _, out _);
      SetColor(theme.PrimaryDarkColor, "#111827FF", out PrimaryDarkColor, out _, out _);
      // Example: with no accent colour, AccentColorHex becomes "#FFF59E0B", the ARGB form of the
      // fallback.
      SetColor(theme.AccentColor, "#F59E0BFF", out AccentColor, out AccentColorHex, out _);
      SetColor(theme.BackgroundColor, "#FFFFFFFF", out BackgroundColor, out _, out BackgroundColors);
      SetColor(theme.BackgroundMenuColor, "#F3F4F6FF", out BackgroundMenuColor, out _, out BackgroundMenuColors);
      SetColor(theme.AppFontColor, "#111827FF", out AppFontColor, out AppFontColorHex, out _);
      SetColor(theme.CategoryBackgroundColor, "#E5E7EBFF", out CategoryBackgroundColor, out CategoryBackgroundColorHex, out CategoryBackgroundColors);
      SetColor(theme.CategoryFontColor, "#111827FF", out CategoryFontColor, out _, out _);
      SetColor(theme.DocumentBackgroundColor, "#FFFFFFFF", out DocumentBackgroundColor, out DocumentBackgroundColorHex, out DocumentBackgroundColors);
      SetColor(theme.DocumentFontColor, "#374151FF", out DocumentFontColor, out _, out _);

      // Blank turns empty or whitespace URLs into null, so callers need only test for null.
      BackgroundUrl = Blank(theme.BackgroundUrl);
      CategoryBackgroundUrl = Blank(theme.CategoryBackgroundUrl);
      DocumentBackgroundUrl = Blank(theme.DocumentBackgroundUrl);
      CategoryIconUrl = Blank(theme.CategoryIconUrl);
      DocumentIconUrl = Blank(theme.DocumentIconUrl);
      BrandLogo = Blank(theme.BrandLogo) ?? "logo";

      AppFontFamily = Blank(theme.AppFontFamily);
      // These fall back to AppFontFamily, which may itself be null.
      CategoryFontFamily = Blank(theme.CategoryFontFamily) ?? AppFontFamily;
      DocumentFontFamily = Blank(theme.DocumentFontFamily) ?? AppFontFamily;
      AppFontSize = Size(theme.AppFontSize, 16);
      // AppFontSize must be set first, since the category and document sizes fall back to it.
      CategoryFontSize = Size(theme.CategoryFontSize, AppFontSize);
      DocumentFontSize = Size(theme.DocumentFontSize, AppFontSize);

      // A missing flag counts as Inherit; app-level flags inherit false.
      AppFontBold = GetValueOrInherit(theme.AppFontBold ?? BooleanOrInheritEnum.Inherit, false);
      AppFontItalic = GetValueOrInherit(theme.AppFontItalic ?? BooleanOrInheritEnum.Inherit, false);
      AppFontUnderline = GetValueOrInherit(theme.AppFontUnderline ?? BooleanOrInheritEnum.Inherit, false);
      CategoryFontBold = GetValueOrInherit(theme.CategoryFontBold ?? BooleanOrInheritEnum.Inherit, AppFontBold);
      CategoryFontItalic = GetValueOrInherit(theme.CategoryFontItalic ?? BooleanOrInheritEnum.Inherit, AppFontItalic);
      CategoryFontUnderline = GetValueOrInherit(theme.CategoryFontUnderline ?? BooleanOrInheritEnum.Inherit, AppFontUnderline);
      DocumentFontBold = GetValueOrInherit(theme.DocumentFontBold ?? BooleanOrInheritEnum.Inherit, AppFontBold);
      DocumentFontItalic = GetValueOrInherit(theme.DocumentFontItalic ?? BooleanOrInheritEnum.Inherit, AppFontItalic);
      DocumentFontUnderline = GetValueOrInherit(theme.DocumentFontUnderline ?? BooleanOrInheritEnum.Inherit, AppFontUnderline);
      IntroFontBold = GetValueOrInherit(theme.IntroFontBold ?? BooleanOrInheritEnum.Inherit, AppFontBold);
      IntroFontItalic = GetValueOrInherit(theme.IntroFontItalic ?? BooleanOrInheritEnum.Inherit, AppFontItalic);
      IntroFontUnderline = GetValueOrInherit(theme.IntroFontUnderline ?? BooleanOrInheritEnum.Inherit, AppFontUnderline);
      // Video flags inherit the document flags, which already took the app flags, so these lines
      // must stay after the document ones.
      VideoFontBold = GetValueOrInherit(theme.VideoFontBold ?? BooleanOrInheritEnum.Inherit, DocumentFontBold);
      VideoFontItalic = GetValueOrInherit(theme.VideoFontItalic ?? BooleanOrInheritEnum.Inherit, DocumentFontItalic);
      VideoFontUnderline = GetValueOrInherit(theme.VideoFontUnderline ?? BooleanOrInheritEnum.Inherit, DocumentFontUnderline);
    }

    /// <summary>
    /// A single colour sets the colour; a list sets the gradient and leaves the colour at its
    /// first entry. The hex string given back is ARGB, as Color.FromHex reads it.
    /// </summary>
    static void SetColor(string value, string fallback, out Color color, out string hex, out Color[] colors)
    {
      var text = string.IsNullOrWhiteSpace(value) ? fallback : value;
      colors = FromStringToColorArray(text);
      if (colors.Length == 0)
      {
        // Resetting text as well keeps the hex string and the colour from the same value; for
        // example, "red" parses to nothing, so both come from the fallback.
        colors = FromStringToColorArray(text = fallback);
      }

      // Every fallback passed in SetChosenBrand parses to at least one colour, so index 0 exists.
      color = colors[0];
      // Only the first entry is used: "#112233FF;#445566FF" gives "#FF112233".
      hex = FromRgbaToArgb(text.Split(',', ';')[0].Trim());
    }

    static string Blank(string value)
    {
      return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    static double Size(string value, double fallback)
    {
      // Parsing uses the invariant culture, so "14.5" reads as 14.5. "14,5", "0" and "-3" all give
      // the fallback.
      return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var size) && size > 0 ? size : fallback;
    }

    /// <summary>
    /// "#RRGGBBAA" becomes "#AARRGGBB"; shorter forms have no alpha and are returned unchanged.
    /// </summary>
    public static string FromRgbaToArgb(string rgba)
    {
      if (string.IsNullOrEmpty(rgba))
      {
        return rgba;
      }

      // "#11223344" loses its '#', and its last two digits move to the front: "#44112233".
      var hex = rgba.Trim().TrimStart('#');
      return hex.Length == 8 ? "#" + hex.Substring(6, 2) + hex.Substring(0, 6) : "#" + hex;
    }

    /// <summary>
    /// One colour or several separated by commas or semicolons, each RGBA; entries that are not
    /// colours are skipped.
    /// </summary>
    public static Color[] FromStringToColorArray(string value)
    {
      if (string.IsNullOrWhiteSpace(value))
      {
        return new Color[] { };
      }

      // Splitting drops empty entries such as ",,". Only 3-, 4-, 6- or 8-digit hex entries pass
      // the filter, and each is converted to ARGB before FromHex.
      return value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
        .Select(part => part.Trim().TrimStart('#'))
        .Where(hex => (hex.Length == 3 || hex.Length == 4 || hex.Length == 6 || hex.Length == 8) && hex.All(Uri.IsHexDigit))
        .Select(hex => Color.FromHex(FromRgbaToArgb(hex)))
        .ToArray();
    }

    public static GradientModel GetGradientModel(Color[] colors)
    {
      // Fewer than two colours give no gradient model.
      if (colors == null || colors.Length < 2)
      {
        return null;
      }

      return new GradientModel { Colors = colors, LeftToRight = false };
    }

    public static bool GetValueOrInherit(BooleanOrInheritEnum value, bool inherited)
    {
      switch (value)
      {
        case BooleanOrInheritEnum.True:
          return true;
        case BooleanOrInheritEnum.False:
          return false;
        // Inherit, and any other value, returns the inherited flag.
        default:
          return inherited;
      }
    }
  }
}
