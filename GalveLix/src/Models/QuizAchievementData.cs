/*
 * Ties one QuizUserAchievement to a business unit and country id pair. It carries data only.
 */
namespace GalveLix.Models
{
  public class QuizAchievementData
  {
    public int BusinessUnitId { get; set; }
    public int CountryId { get; set; }
    public QuizUserAchievement QuizAchievement { get; set; }
  }
}
