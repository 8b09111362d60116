/*
 * An interface for setting the status bar colour from shared code.
 */
using Xamarin.Forms;

namespace GalveLix.Interfaces
{
  public interface INavigationBarColor
  {
    void SetStatusBarColor(Color color);
  }
}
