namespace GalveLix.Interfaces
{
  /// <summary>
  /// iOS only: clears the web view's cookies after a single sign-on logout.
  /// </summary>
  public interface ICookieCleaner
  {
    void Clear();
  }
}
