namespace GalveLix.Models
{
  /// <summary>
  /// A brand: a business unit in a country, with the theme the app takes when it is chosen.
  /// </summary>
  public class BusinessUnitCountry
  {
    public int BusinessUnitId { get; set; }
    public string BusinessUnitName { get; set; }
    public int CountryId { get; set; }
    public string CountryName { get; set; }
    public bool IsDefault { get; set; }
    public BrandTheme Theme { get; set; }

    public override string ToString()
    {
      return $"{BusinessUnitName} ({CountryName})";
    }
  }

  /// <summary>
  /// The brand's theme as the backend sends it: colours as RGBA hex ("#RRGGBBAA", several
  /// separated by commas for a gradient), sizes as numbers, flags as True, False or Inherit.
  /// Anything left empty keeps the app's default.
  /// </summary>
  public class BrandTheme
  {
    public string PrimaryColor { get; set; }
    public string PrimaryDarkColor { get; set; }
    public string AccentColor { get; set; }
    public string BackgroundColor { get; set; }
    public string BackgroundMenuColor { get; set; }
    public string BackgroundUrl { get; set; }
    public string BrandLogo { get; set; }
    public string AppFontColor { get; set; }
    public string AppFontFamily { get; set; }
    public string AppFontSize { get; set; }
    public BooleanOrInheritEnum? AppFontBold { get; set; }
    public BooleanOrInheritEnum? AppFontItalic { get; set; }
    public BooleanOrInheritEnum? AppFontUnderline { get; set; }
    public string CategoryBackgroundColor { get; set; }
    public string CategoryBackgroundUrl { get; set; }
    public string CategoryFontColor { get; set; }
    public string CategoryFontFamily { get; set; }
    public string CategoryFontSize { get; set; }
    public BooleanOrInheritEnum? CategoryFontBold { get; set; }
    public BooleanOrInheritEnum? CategoryFontItalic { get; set; }
    public BooleanOrInheritEnum? CategoryFontUnderline { get; set; }
    public string CategoryIconUrl { get; set; }
    public string DocumentBackgroundColor { get; set; }
    public string DocumentBackgroundUrl { get; set; }
    public string DocumentFontColor { get; set; }
    public string DocumentFontFamily { get; set; }
    public string DocumentFontSize { get; set; }
    public BooleanOrInheritEnum? DocumentFontBold { get; set; }
    public BooleanOrInheritEnum? DocumentFontItalic { get; set; }
    public BooleanOrInheritEnum? DocumentFontUnderline { get; set; }
    public string DocumentIconUrl { get; set; }
    public BooleanOrInheritEnum? IntroFontBold { get; set; }
    public BooleanOrInheritEnum? IntroFontItalic { get; set; }
    public BooleanOrInheritEnum? IntroFontUnderline { get; set; }
    public BooleanOrInheritEnum? VideoFontBold { get; set; }
    public BooleanOrInheritEnum? VideoFontItalic { get; set; }
    public BooleanOrInheritEnum? VideoFontUnderline { get; set; }
  }
}
