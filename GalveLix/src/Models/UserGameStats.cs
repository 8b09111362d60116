/*
 * Win, loss and draw counts, best streaks and achievement counts for a user. PlayedChallenges is
 * computed from the first three counts.
 */
using GalveLix.Helpers;

namespace GalveLix.Models
{
  public class UserGameStats : ObservableObject
  {
    public int WonChallenges { get; set; }

    public int LostChallenges { get; set; }

    public int DrawnChallenges { get; set; }

    public int BestWonChallengesStrike { get; set; }

    public int BestLostChallengesStrike { get; set; }

    public int UserAchievementsCount { get; set; }

    public int AchievementsCount { get; set; }

    public int PlayedChallenges
    {
      get
      {
        // Summed on every read, for example 5 won, 3 lost and 2 drawn give 10. It raises no change
        // notification of its own.
        return WonChallenges + LostChallenges + DrawnChallenges;
      }
    }
  }
}
