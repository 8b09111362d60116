namespace GalveLix.Models.Communication.Responses
{
  /// <summary>
  /// RedirectUrl is the single sign-on logout page for a single sign-on session, else null.
  /// </summary>
  public class SignOutResponse
  {
    public string RedirectUrl { get; set; }
  }
}
