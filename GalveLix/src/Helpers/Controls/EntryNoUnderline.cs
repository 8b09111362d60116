using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// An entry without the platform's underline; Borders says whether the iOS border stays.
  /// </summary>
  public class EntryNoUnderline : Entry
  {
    public static readonly BindableProperty BordersProperty =
      BindableProperty.Create(nameof(Borders), typeof(bool), typeof(EntryNoUnderline), true);

    public bool Borders
    {
      get { return (bool)GetValue(BordersProperty); }
      set { SetValue(BordersProperty, value); }
    }
  }
}
