using GalveLix.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Helpers
{
  /// <summary>
  /// {local:Translate Key} in XAML: the AppResources text for the key in AppResources.Culture; an
  /// unknown key shows itself.
  /// </summary>
  [ContentProperty("Text")]
  public class TranslateExtension : IMarkupExtension
  {
    public string Text { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
      if (Text == null)
      {
        return string.Empty;
      }

      return AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;
    }
  }
}
