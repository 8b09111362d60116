using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// Underlines a label's text. The platform effect is exported as "MellaTec.UnderlineEffect";
  /// without one the label stays as it is.
  /// </summary>
  public class UnderlineEffect : RoutingEffect
  {
    public const string EffectName = "MellaTec.UnderlineEffect";

    public UnderlineEffect() : base(EffectName)
    {
    }
  }
}
