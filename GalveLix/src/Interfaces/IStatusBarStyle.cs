namespace GalveLix.Interfaces
{
  /// <summary>
  /// iOS only: light or dark status bar text.
  /// </summary>
  public interface IStatusBarStyle
  {
    void SetStatusBarStyle(bool lightTheme);
  }
}
