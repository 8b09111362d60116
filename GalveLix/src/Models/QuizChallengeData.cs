/*
 * Carries a challenge id with its business unit, country and a notification status value. It holds
 * no logic.
 */
namespace GalveLix.Models
{
  public class QuizChallengeData
  {
    public int QuizChallengeId { get; set; }
    public int BusinessUnitId { get; set; }
    public int CountryId { get; set; }
    public QuizChallengeNotificationStatus Status { get; set; }
  }
}
