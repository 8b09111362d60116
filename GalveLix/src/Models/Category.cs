/*
 * Holds one node of a category tree read from JSON with Newtonsoft.Json, together with style
 * settings for the category, its intro text, and the documents and videos listed under it. Style
 * values are turned into ready-to-use values as they are set: color text becomes a Xamarin.Forms
 * Color, size text becomes a double, and each three-state bold, underline or italic flag becomes a
 * plain bool decided by ThemeHelper.GetValueOrInherit together with a theme value. The raw strings
 * are kept alongside, so each string getter returns exactly what was last set. A root with no JSON
 * of its own is built with the list constructor, which gives it PARENT_CATEGORY_ID as its Id.
 */
using GalveLix.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace GalveLix.Models
{
  public class Category : ObservableObject
  {
    #region Constants

    /// <summary>
    /// Written as the Id of every Category made through the list constructor. It is a volatile
    /// static field, not a const, so a change made on one thread is seen by constructions that
    /// follow on other threads.
    /// </summary>
    public static volatile int PARENT_CATEGORY_ID = -1;

    #endregion Constants

    public int Id { get; set; }

    public int Sequence { get; set; }

    public string Name { get; set; }

    public string Intro { get; set; }

    public string Type { get; set; }

    /// <summary>
    /// Child categories. The field stays null unless JSON or the list constructor fills it.
    /// </summary>
    public List<Category> Categories { get; set; }

    public List<int> DocumentIds { get; set; }

    public string FontFamily { get; set; }

    /// <summary>
    /// JSON-only mapping for the "FontBold" key. Newtonsoft.Json reads this private property
    /// because of its JsonProperty attribute. The setter resolves the flag into IsFontBold. The
    /// getter only writes True or False, so a serialized copy holds the resolved value and not the
    /// original choice.
    /// </summary>
    [JsonProperty(PropertyName = "FontBold")]
    BooleanOrInheritEnum fontBold
    {
      get
      {
        return IsFontBold ? BooleanOrInheritEnum.True : BooleanOrInheritEnum.False;
      }

      set
      {
        IsFontBold = ThemeHelper.GetValueOrInherit(value, ThemeHelper.CategoryFontBold);
      }
    }

    /// <summary>
    /// Resolved bold flag for the category text. Assigning it directly also changes what is written
    /// under "FontBold".
    /// </summary>
    public bool IsFontBold;

    /// <summary>
    /// Same pattern as fontBold, for the "FontUnderline" key, resolved into IsFontUnderline.
    /// </summary>
    [JsonProperty(PropertyName = "FontUnderline")]
    BooleanOrInheritEnum fontUnderline
    {
      get
      {
        return IsFontUnderline ? BooleanOrInheritEnum.True : BooleanOrInheritEnum.False;
      }

      set
      {
        IsFontUnderline = ThemeHelper.GetValueOrInherit(value, ThemeHelper.CategoryFontUnderline);
      }
    }

    public bool IsFontUnderline;

    /// <summary>
    /// Same pattern as fontBold, for the "FontItalic" key, resolved into IsFontItalic.
    /// </summary>
    [JsonProperty(PropertyName = "FontItalic")]
    BooleanOrInheritEnum fontItalic
    {
      get
      {
        return IsFontItalic ? BooleanOrInheritEnum.True : BooleanOrInheritEnum.False;
      }

      set
      {
        IsFontItalic = ThemeHelper.GetValueOrInherit(value, ThemeHelper.CategoryFontItalic);
      }
    }

    public bool IsFontItalic;

    public string FontSize { get; set; }

    public string BackgroundColor { get; set; }

    public string BackgroundUrl { get; set; }

    public string FontColor { get; set; }

    public string IconUrl { get; set; }

    /// <summary>
    /// No setter in this class fills this array, unlike DocumentDefaultBackgroundColors and
    /// VideoDefaultBackgroundColors.
    /// </summary>
    public Color[] BackgroundColors { get; set; }

    public string IntroFontFamily { get; set; }

    public int? IntroFontSize { get; set; }

    /// <summary>
    /// Parsed form of IntroFontColor. It stays at the default Color until a non-blank value is set.
    /// </summary>
    public Color IntroFontColorHex;

    private string introFontColor;
    public string IntroFontColor
    {
      get
      {
        return introFontColor;
      }

      set
      {
        // This check also skips text made only of spaces. The document and video color setters
        // skip only null or empty text. A blank value leaves the last parsed color in place.
        if (!string.IsNullOrWhiteSpace(value))
        {
          IntroFontColorHex = Color.FromHex(ThemeHelper.FromRgbaToArgb(value));
        }

        // The raw string is stored even when it is blank, so the getter echoes exactly what JSON
        // held.
        introFontColor = value;
      }
    }

    /// <summary>
    /// Intro flags follow the fontBold pattern under their own JSON keys, resolved against
    /// ThemeHelper's intro values.
    /// </summary>
    [JsonProperty(PropertyName = "IntroFontBold")]
    BooleanOrInheritEnum IntroFontBold
    {
      get
      {
        return IsIntroFontBold ? BooleanOrInheritEnum.True : BooleanOrInheritEnum.False;
      }

      set
      {
        IsIntroFontBold = ThemeHelper.GetValueOrInherit(value, ThemeHelper.IntroFontBold);
      }
    }

    public bool IsIntroFontBold;

    [JsonProperty(PropertyName = "IntroFontUnderline")]
    BooleanOrInheritEnum IntroFontUnderline
    {
      get
      {
        return IsIntroFontUnderline ? BooleanOrInheritEnum.True : BooleanOrInheritEnum.False;
      }

      set
      {
        IsIntroFontUnderline = ThemeHelper.GetValueOrInherit(value, ThemeHelper.IntroFontUnderline);
      }
    }

    public bool IsIntroFontUnderline;

    [JsonProperty(PropertyName = "IntroFontItalic")]
    BooleanOrInheritEnum IntroFontItalic
    {
      get
      {
        return IsIntroFontItalic ? BooleanOrInheritEnum.True : BooleanOrInheritEnum.False;
      }

      set
      {
        IsIntroFontItalic = ThemeHelper.GetValueOrInherit(value, ThemeHelper.IntroFontItalic);
      }
    }

    public bool IsIntroFontItalic;

    public string DocumentIconUrl { get; set; }

    /// <summary>
    /// Document flags follow the fontBold pattern, resolved against ThemeHelper's document values.
    /// </summary>
    [JsonProperty(PropertyName = "DocumentFontItalic")]
    BooleanOrInheritEnum documentFontItalic
    {
      get
      {
        return IsDocumentFontItalic ? BooleanOrInheritEnum.True : BooleanOrInheritEnum.False;
      }

      set
      {
        IsDocumentFontItalic = ThemeHelper.GetValueOrInherit(value, ThemeHelper.DocumentFontItalic);
      }
    }

    public bool IsDocumentFontItalic;

    [JsonProperty(PropertyName = "DocumentFontBold")]
    BooleanOrInheritEnum documentFontBold
    {
      get
      {
        return IsDocumentFontBold ? BooleanOrInheritEnum.True : BooleanOrInheritEnum.False;
      }

      set
      {
        IsDocumentFontBold = ThemeHelper.GetValueOrInherit(value, ThemeHelper.DocumentFontBold);
      }
    }

    public bool IsDocumentFontBold;

    [JsonProperty(PropertyName = "DocumentFontUnderline")]
    BooleanOrInheritEnum documentFontUnderline
    {
      get
      {
        return IsDocumentFontUnderline ? BooleanOrInheritEnum.True : BooleanOrInheritEnum.False;
      }

      set
      {
        IsDocumentFontUnderline = ThemeHelper.GetValueOrInherit(value, ThemeHelper.DocumentFontUnderline);
      }
    }
    public bool IsDocumentFontUnderline;

    /// <summary>
    /// Filled by the DocumentBackgroundColor setter. A gradient sets the array and makes the single
    /// color Transparent; a single color sets only the color.
    /// </summary>
    public Color DocumentDefaultBackgroundColor;
    /// <summary>
    /// Stays null until a value with two or more colors is set. A later single-color value does not
    /// clear it, so an earlier array remains.
    /// </summary>
    public Color[] DocumentDefaultBackgroundColors;

    /// <summary>
    /// Parsed form of DocumentFontColor. Null or empty input leaves the previous color.
    /// </summary>
    public Color DocumentDefaultFontColor;

    private string documentFontColor;
    public string DocumentFontColor
    {
      get
      {
        return documentFontColor;
      }

      set
      {
        if (!string.IsNullOrEmpty(value))
        {
          DocumentDefaultFontColor = Color.FromHex(ThemeHelper.FromRgbaToArgb(value));
        }
        documentFontColor = value;
      }
    }

    /// <summary>
    /// Stays 0 until DocumentFontSize receives a non-empty value. For example, "14.5" becomes 14.5.
    /// </summary>
    public double DocumentDefaultFontSize;

    private string documentFontFamily;
    public string DocumentFontFamily
    {
      get
      {
        return documentFontFamily;
      }

      set
      {
        if (!string.IsNullOrEmpty(value))
        {
          DocumentDefaultFontFamily = value;
        }
        documentFontFamily = value;
      }
    }

    /// <summary>
    /// Keeps the last non-empty family. Setting DocumentFontFamily to null leaves this value as it
    /// was, while the DocumentFontFamily getter then returns null.
    /// </summary>
    public string DocumentDefaultFontFamily;

    private string documentFontSize;
    public string DocumentFontSize
    {
      get
      {
        return documentFontSize;
      }

      set
      {
        if (!string.IsNullOrEmpty(value))
        {
          // The server writes sizes with a dot, whatever the device's culture. Text that is not a
          // number throws, and the exception escapes this setter.
          DocumentDefaultFontSize = double.Parse(value, CultureInfo.InvariantCulture);
        }
        documentFontSize = value;
      }
    }

    private string documentBackgroundColor;
    public string DocumentBackgroundColor
    {
      get
      {
        return documentBackgroundColor;
      }

      set
      {
        Color[] gradientDocumentDefaultBackgroundColor = new Color[] { };
        if (!string.IsNullOrEmpty(value))
        {
          gradientDocumentDefaultBackgroundColor = ThemeHelper.FromStringToColorArray(value);
          // The helper's result decides the branch. A null result, or an array of zero or one
          // color, falls through to parsing the whole string as a single color. Only two or more
          // colors are kept as a gradient.
          if (gradientDocumentDefaultBackgroundColor != null && gradientDocumentDefaultBackgroundColor.Length > 1)
          {
            DocumentDefaultBackgroundColors = gradientDocumentDefaultBackgroundColor;
            DocumentDefaultBackgroundColor = Color.Transparent;
          }
          else
          {
            // The full original text goes to Color.FromHex here, not the single element the helper
            // may have returned.
            DocumentDefaultBackgroundColor = Color.FromHex(ThemeHelper.FromRgbaToArgb(value));
          }
        }

        // The raw text is stored even when it is empty. In that case the derived color fields keep
        // their earlier values.
        documentBackgroundColor = value;
      }
    }

    public string DocumentBackgroundUrl { get; set; }

    public string VideoIconUrl { get; set; }

    /// <summary>
    /// Video flags follow the fontBold pattern, resolved against ThemeHelper's video values.
    /// </summary>
    [JsonProperty(PropertyName = "VideoFontItalic")]
    BooleanOrInheritEnum videoFontItalic
    {
      get
      {
        return IsVideoFontItalic ? BooleanOrInheritEnum.True : BooleanOrInheritEnum.False;
      }

      set
      {
        IsVideoFontItalic = ThemeHelper.GetValueOrInherit(value, ThemeHelper.VideoFontItalic);
      }
    }

    public bool IsVideoFontItalic;

    [JsonProperty(PropertyName = "VideoFontBold")]
    BooleanOrInheritEnum videoFontBold
    {
      get
      {
        return IsVideoFontBold ? BooleanOrInheritEnum.True : BooleanOrInheritEnum.False;
      }

      set
      {
        IsVideoFontBold = ThemeHelper.GetValueOrInherit(value, ThemeHelper.VideoFontBold);
      }
    }

    public bool IsVideoFontBold;

    [JsonProperty(PropertyName = "VideoFontUnderline")]
    BooleanOrInheritEnum videoFontUnderline
    {
      get
      {
        return IsVideoFontUnderline ? BooleanOrInheritEnum.True : BooleanOrInheritEnum.False;
      }

      set
      {
        IsVideoFontUnderline = ThemeHelper.GetValueOrInherit(value, ThemeHelper.VideoFontUnderline);
      }
    }

    public bool IsVideoFontUnderline;

    /// <summary>
    /// These are filled by the VideoBackgroundColor setter under the same rules as the document
    /// colors. A gradient sets the array and makes the single color Transparent.
    /// </summary>
    public Color VideoDefaultBackgroundColor;
    public Color[] VideoDefaultBackgroundColors;

    public Color VideoDefaultFontColor;

    private string videoFontColor;
    public string VideoFontColor
    {
      get
      {
        return videoFontColor;
      }

      set
      {
        if (!string.IsNullOrEmpty(value))
        {
          VideoDefaultFontColor = Color.FromHex(ThemeHelper.FromRgbaToArgb(value));
        }
        videoFontColor = value;
      }
    }

    /// <summary>
    /// Stays 0 until VideoFontSize receives a non-empty value.
    /// </summary>
    public double VideoDefaultFontSize;

    private string videoFontFamily;
    public string VideoFontFamily
    {
      get
      {
        return videoFontFamily;
      }

      set
      {
        if (!string.IsNullOrEmpty(value))
        {
          VideoDefaultFontFamily = value;
        }
        videoFontFamily = value;
      }
    }

    public string VideoDefaultFontFamily;

    private string videoFontSize;
    /// <summary>
    /// Parsed with the invariant culture, like DocumentFontSize, so text that is not a number
    /// throws out of the setter.
    /// </summary>
    public string VideoFontSize
    {
      get
      {
        return videoFontSize;
      }

      set
      {
        if (!string.IsNullOrEmpty(value))
        {
          VideoDefaultFontSize = double.Parse(value, CultureInfo.InvariantCulture);
        }
        videoFontSize = value;
      }
    }
    
    private string videoBackgroundColor;
    public string VideoBackgroundColor
    {
      get
      {
        return videoBackgroundColor;
      }

      set
      {
        Color[] gradientVideoDefaultBackgroundColor = new Color[] { };
        if (!string.IsNullOrEmpty(value))
        {
          gradientVideoDefaultBackgroundColor = ThemeHelper.FromStringToColorArray(value);
          if (gradientVideoDefaultBackgroundColor != null && gradientVideoDefaultBackgroundColor.Length > 1)
          {
            VideoDefaultBackgroundColors = gradientVideoDefaultBackgroundColor;
            VideoDefaultBackgroundColor = Color.Transparent;
          }
          else
          {
            VideoDefaultBackgroundColor = Color.FromHex(ThemeHelper.FromRgbaToArgb(value));
          }
        }

        videoBackgroundColor = value;
      }
    }

    public string VideoBackgroundUrl { get; set; }

    /// <summary>
    /// When both constructors are public, Newtonsoft.Json uses this parameterless one. Deserialized
    /// categories therefore take their Id from JSON, not from PARENT_CATEGORY_ID.
    /// </summary>
    public Category()
    {
    }

    /// <summary>
    /// Builds a root around an existing list and sets only Id and Categories. Every style field
    /// keeps its default. The parameter shadows the property, which is why the assignment needs
    /// this.
    /// </summary>
    public Category(List<Category> Categories)
    {
      Id = PARENT_CATEGORY_ID;
      this.Categories = Categories;
    }

    /// <summary>
    /// Returns Name, which is null if no name was set.
    /// </summary>
    public override string ToString()
    {
      return Name;
    }
  }
}
