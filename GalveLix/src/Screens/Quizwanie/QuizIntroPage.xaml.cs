/*
 * Loads the quiz game once per page instance and then rewrites the navigation stack under this
 * page before popping it. The user ends on the welcome page, on the dashboard, or on a challenge
 * with the dashboard beneath it. If the game is inactive, an alert shows and the page just pops.
 * Failed requests go to Utils.RequestUnsuccesful, which is given callbacks to retry once, to start
 * over or to leave.
 */
using System.Linq;
using GalveLix.Helpers;
using GalveLix.Models;
using GalveLix.Models.Communication.Base;
using GalveLix.Resx;
using GalveLix.Screens.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens.Quizwanie
{
    /// <summary>
    /// Loads the quiz game of the chosen brand (or of the brand a quiz notification names), then
    /// replaces itself with the welcome page for a player without a nickname, or with the quiz
    /// dashboard; a notification's challenge opens on top of the dashboard.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizIntroPage : BaseContentPage
    {
        private readonly QuizChallengeData challengeData;
        /// <summary>
        /// Set on the first OnAppearing and not reset in this class. Later appearances, such as the
        /// return after an alert, start no second load.
        /// </summary>
        private bool loading;

        public QuizIntroPage() : this(null)
        {
        }

        public QuizIntroPage(QuizChallengeData challengeData)
        {
            InitializeComponent();
            this.challengeData = challengeData;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (!loading)
            {
                loading = true;
                LoadGame();
            }
        }

        private void LoadGame(bool retried = false)
        {
            var brand = Settings.ChosenBusinessUnitCountry;
            // Each id falls back to the chosen brand on its own when the notification data is null
            // or lacks it.
            var businessUnitId = challengeData?.BusinessUnitId ?? brand.BusinessUnitId;
            var countryId = challengeData?.CountryId ?? brand.CountryId;

            ApiHelper.GetQuizGameInfo(businessUnitId, countryId, (isSuccess, response) =>
            {
                if (isSuccess && response is QuizGameInfoResponse gameInfo)
                {
                    // The helper is rebuilt on the callback's thread, before the UI step below
                    // reads IsActiveGame and User.
                    QuizHelper.Instance.RebuildHelper(gameInfo);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (!QuizHelper.IsActiveGame)
                        {
                            await DisplayAlert(AppResources.Information, AppResources.GameNotAvailableInfo, AppResources.Close);
                            await Navigation.PopAsync(false);
                            return;
                        }

                        if (QuizHelper.User == null || !QuizHelper.User.IsNicknameSet())
                        {
                            Navigation.InsertPageBefore(new WelcomeScreenPage(), this);
                            await Navigation.PopAsync(false);
                            return;
                        }

                        // Both pages are inserted before this one, dashboard first. After the pop,
                        // Back from the challenge lands on the dashboard.
                        Navigation.InsertPageBefore(new QuizDashboard(), this);
                        // The notification's challenge is looked up among the sorted challenges.
                        // With no match, only the dashboard is inserted.
                        var challenge = QuizHelper.GetSortedChallenges().FirstOrDefault(c => c.Id == challengeData?.QuizChallengeId);
                        if (challenge != null)
                        {
                            Navigation.InsertPageBefore(new ChallengePage(challenge), this);
                        }
                        await Navigation.PopAsync(false);
                    });
                }
                else if (retried || response == null)
                {
                    Utils.DisplaySomethingWentWrongDialog(this);
                }
                else
                {
                    // The retry callback passes retried as true, so a second failure takes the
                    // branch above. The start-over callback resets it to false, and the last
                    // callback pops this page.
                    Utils.RequestUnsuccesful(response, retried, this, () => LoadGame(true), InvalidCredidentials, () => LoadGame(), () => Navigation.PopAsync(false));
                }
            });
        }
    }
}
