using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// A frame whose outline (OutlineColor) the platform draws along its rounded corners.
  /// </summary>
  public class CustomFrame : Frame
  {
  }
}
