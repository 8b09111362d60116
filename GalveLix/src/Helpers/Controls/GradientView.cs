using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// A view that a platform renderer fills with a linear gradient: its colours, the size the
  /// gradient spans and the direction (top to bottom unless LeftToRight) follow a GradientModel.
  /// It has no size of its own; the layout stretches it over what it backs.
  /// </summary>
  public class GradientView : View
  {
    public static readonly BindableProperty ColorsProperty =
      BindableProperty.Create(nameof(Colors), typeof(Color[]), typeof(GradientView), null);

    public static readonly BindableProperty ViewWidthProperty =
      BindableProperty.Create(nameof(ViewWidth), typeof(double), typeof(GradientView), 0d);

    public static readonly BindableProperty ViewHeightProperty =
      BindableProperty.Create(nameof(ViewHeight), typeof(double), typeof(GradientView), 0d);

    public static readonly BindableProperty LeftToRightProperty =
      BindableProperty.Create(nameof(LeftToRight), typeof(bool), typeof(GradientView), false);

    public Color[] Colors
    {
      get { return (Color[])GetValue(ColorsProperty); }
      set { SetValue(ColorsProperty, value); }
    }

    public double ViewWidth
    {
      get { return (double)GetValue(ViewWidthProperty); }
      set { SetValue(ViewWidthProperty, value); }
    }

    public double ViewHeight
    {
      get { return (double)GetValue(ViewHeightProperty); }
      set { SetValue(ViewHeightProperty, value); }
    }

    public bool LeftToRight
    {
      get { return (bool)GetValue(LeftToRightProperty); }
      set { SetValue(LeftToRightProperty, value); }
    }

    /// <summary>
    /// Binds the view to the model, so later changes of the model (its size as the page lays
    /// out) reach the view.
    /// </summary>
    public void setBindings(GradientModel model)
    {
      SetBinding(ColorsProperty, new Binding(nameof(GradientModel.Colors), source: model));
      SetBinding(ViewWidthProperty, new Binding(nameof(GradientModel.ViewWidth), source: model));
      SetBinding(ViewHeightProperty, new Binding(nameof(GradientModel.ViewHeight), source: model));
      SetBinding(LeftToRightProperty, new Binding(nameof(GradientModel.LeftToRight), source: model));
    }

    protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
    {
      return new SizeRequest(Size.Zero);
    }
  }
}
