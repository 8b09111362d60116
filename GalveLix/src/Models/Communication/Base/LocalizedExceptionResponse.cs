namespace GalveLix.Models.Communication.Base
{
  /// <summary>
  /// A failed request whose body names the reason, e.g. QUIZ_CHALLENGE_BOT_LIMIT.
  /// </summary>
  public class LocalizedExceptionResponse
  {
    public string Message { get; set; }
  }
}
