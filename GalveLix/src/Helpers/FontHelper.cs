using Xamarin.Forms;

namespace GalveLix.Helpers
{
  public static class FontHelper
  {
    public static FontAttributes GetFontAttributes(bool bold, bool italic)
    {
      var attributes = FontAttributes.None;
      if (bold)
      {
        attributes |= FontAttributes.Bold;
      }
      if (italic)
      {
        attributes |= FontAttributes.Italic;
      }
      return attributes;
    }

    /// <summary>
    /// The face of a font family for the style: "Family-Bold", "Family-Italic", "Family-BoldItalic"
    /// or "Family-Regular"; no family gives null, the platform's default font.
    /// </summary>
    public static string GetFont(string family, bool bold, bool italic)
    {
      if (string.IsNullOrWhiteSpace(family))
      {
        return null;
      }

      var style = (bold ? "Bold" : "") + (italic ? "Italic" : "");
      return $"{family}-{(style.Length > 0 ? style : "Regular")}";
    }
  }
}
