/*
 * Holds the four values that GradientView.setBindings binds by name to its own properties. Each
 * setter stores its value through ObservableObject's SetProperty with the matching backing field.
 */
using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// What a GradientView draws: its colours, the size it covers and the direction.
  /// </summary>
  public class GradientModel : ObservableObject
  {
    private Color[] colors;
    public Color[] Colors
    {
      get { return colors; }
      set { SetProperty(ref colors, value); }
    }

    private double viewWidth;
    public double ViewWidth
    {
      get { return viewWidth; }
      set { SetProperty(ref viewWidth, value); }
    }

    private double viewHeight;
    public double ViewHeight
    {
      get { return viewHeight; }
      set { SetProperty(ref viewHeight, value); }
    }

    /// <summary>
    /// False means a top-to-bottom gradient, as GradientView describes.
    /// </summary>
    private bool leftToRight;
    public bool LeftToRight
    {
      get { return leftToRight; }
      set { SetProperty(ref leftToRight, value); }
    }
  }
}
