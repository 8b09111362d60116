using GalveLix.Models;
using GalveLix.Models.Communication.Base;
using System.Collections.Generic;
using System.Linq;

namespace GalveLix.Helpers
{
  /// <summary>
  /// The quiz game of the chosen brand as last loaded: the user, their challenges, the bot games
  /// left, the rankings and the stats.
  /// </summary>
  public class QuizHelper
  {
    public static QuizHelper Instance { get; } = new QuizHelper();

    public static QuizUser User { get; private set; }
    public static int QuizGameId { get; private set; }
    public static bool IsActiveGame { get; private set; }
    public static int? AvailableChallangesWithBotCount { get; private set; }
    public static List<QuizUser> GlobalRanking { get; private set; } = new List<QuizUser>();
    public static List<QuizRestaurant> RestaurantsRanking { get; private set; } = new List<QuizRestaurant>();
    public static UserGameStats Stats { get; private set; } = new UserGameStats();

    private static List<Challenge> challenges = new List<Challenge>();

    public void RebuildHelper(QuizGameInfoResponse gameInfo)
    {
      QuizGameId = gameInfo.QuizGameId;
      IsActiveGame = gameInfo.IsActive;
      User = gameInfo.User;
      AvailableChallangesWithBotCount = gameInfo.AvailableChallengesWithBotCount;
      challenges = gameInfo.Challenges ?? new List<Challenge>();
      GlobalRanking = gameInfo.GlobalRanking ?? new List<QuizUser>();
      RestaurantsRanking = gameInfo.RestaurantsRanking ?? new List<QuizRestaurant>();
      Stats = gameInfo.Stats ?? new UserGameStats();
    }

    /// <summary>
    /// The challenges waiting for the user come first (an invitation to answer, a turn to take),
    /// then those waiting for the opponent, then the ended ones; newest first within each.
    /// </summary>
    public static List<Challenge> GetSortedChallenges()
    {
      return challenges.OrderBy(Rank).ThenByDescending(challenge => challenge.Id).ToList();
    }

    private static int Rank(Challenge challenge)
    {
      switch (challenge.Status)
      {
        case QuizChallengeStatus.Invitation:
          return challenge.OpponentUser?.UserId == challenge.InvitedByQuizUserId ? 0 : 1;
        case QuizChallengeStatus.Accepted:
          return challenge.ActionStatus == QuizChallengeActionStatus.AnswerQuestion || challenge.ActionStatus == QuizChallengeActionStatus.ChooseCategory ? 0 : 1;
        default:
          return 2;
      }
    }
  }
}
