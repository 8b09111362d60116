using System.Collections.Generic;

namespace GalveLix.Models.Communication.Base
{
  /// <summary>
  /// The brand's quiz game as the user sees it: the user, their challenges, how many bot games are
  /// left, the rankings and the user's stats.
  /// </summary>
  public class QuizGameInfoResponse
  {
    public int QuizGameId { get; set; }
    public bool IsActive { get; set; }
    public QuizUser User { get; set; }
    public List<Challenge> Challenges { get; set; }
    public int? AvailableChallengesWithBotCount { get; set; }
    public List<QuizUser> GlobalRanking { get; set; }
    public List<QuizRestaurant> RestaurantsRanking { get; set; }
    public UserGameStats Stats { get; set; }
  }
}
