/*
 * Fills the challenge screen's two player rows, its rounds view and its button from the given
 * challenge and from the user QuizHelper holds.
 */
using GalveLix.Helpers;
using GalveLix.Models;
using GalveLix.Resx;
using GalveLix.Screens.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens.Quizwanie
{
    /// <summary>
    /// One challenge: both players with their positions and points, the rounds and the
    /// challenge's status.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChallengePage : BaseContentPage
    {
        public ChallengePage(Challenge challenge)
        {
            InitializeComponent();

            SetPlayer(QuizHelper.User, userName, userAvatar, userRankingText, userRanking, userPoints);
            SetPlayer(challenge.OpponentUser, opponentName, opponentAvatar, opponentRankingText, opponentRanking, opponentPoints);
            challengeRound.SetChallenge(challenge);
            challengeButtonBar.ButtonText = challenge.StatusInfo.ToUpper();
        }

        /// <summary>
        /// With a null player, the name, avatar and position are left empty and the points span
        /// reads " ( " followed by the Points text and ")". The "Position " label is always set.
        /// </summary>
        private static void SetPlayer(QuizUser player, Label name, FFImageLoading.Forms.CachedImage avatar, Span rankingText, Span ranking, Span points)
        {
            name.Text = player?.Nickname;
            avatar.Source = player?.AvatarUrl;
            rankingText.Text = $"{AppResources.Position} ";
            ranking.Text = player?.Position.ToString();
            points.Text = $" ({player?.Points} {AppResources.Points})";
        }
    }
}
