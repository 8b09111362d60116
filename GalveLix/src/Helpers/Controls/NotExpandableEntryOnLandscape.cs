using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// An entry that keeps its place in landscape instead of the platform's full-screen editor.
  /// </summary>
  public class NotExpandableEntryOnLandscape : Entry
  {
  }
}
