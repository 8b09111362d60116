using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// A button whose text can sit at the start, centre or end.
  /// </summary>
  public class ExtendedButton : Button
  {
    public static readonly BindableProperty HorizontalContentAlignmentProperty =
      BindableProperty.Create(nameof(HorizontalContentAlignment), typeof(TextAlignment), typeof(ExtendedButton), TextAlignment.Center);

    public TextAlignment HorizontalContentAlignment
    {
      get { return (TextAlignment)GetValue(HorizontalContentAlignmentProperty); }
      set { SetValue(HorizontalContentAlignmentProperty, value); }
    }
  }
}
