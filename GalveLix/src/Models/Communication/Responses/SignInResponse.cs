namespace GalveLix.Models.Communication.Responses
{
  /// <summary>
  /// A new session: its token, the user and the user's quiz nickname (null until one is set).
  /// </summary>
  public class SignInResponse
  {
    public string Token { get; set; }
    public User User { get; set; }
    public string Nickname { get; set; }
    public bool IsSSOUser { get; set; }
  }
}
