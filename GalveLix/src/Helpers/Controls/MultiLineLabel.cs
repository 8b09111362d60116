using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// A label that shows at most Lines lines.
  /// </summary>
  public class MultiLineLabel : Label
  {
    public int Lines
    {
      get { return MaxLines; }
      set { MaxLines = value; }
    }
  }
}
