/*
 * Game settings as plain integers: round and question counts, hour and second limits, points for
 * each outcome, a bonus, and a bot percentage. Nothing here checks their ranges.
 */
namespace GalveLix.Models
{
    public class Setting
    {
        public int NumberOfRounds { get; set; }
        public int NumberOfQuestions { get; set; }
        public int HoursForChallenges { get; set; }
        public int NumberOfTopUsersInGlobalRanking { get; set; }
        public int SecondsForAnswer { get; set; }
        public int SecondsForWaitingOpponent { get; set; }
        public int PointsForWin { get; set; }
        public int PointsForDraw { get; set; }
        public int PointsForDefeat { get; set; }
        public int BonusPointsForAllCorrectAnswers { get; set; }
        public int BotPercentageEffectiveness { get; set; }        
    }
}
