using GalveLix.Models;
using GalveLix.Resx;
using GalveLix.Screens.Quizwanie;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// Shown while the server looks for a random opponent; the challenge it finds opens in a
  /// ChallengePage.
  /// </summary>
  public class QuizFindChallengePopup : QuizPopupPage
  {
    private readonly Page page;

    public QuizFindChallengePopup(Page page)
    {
      this.page = page;
      CloseWhenBackgroundIsClicked = false;
      SetCard(new ActivityIndicator { IsRunning = true, Color = ThemeHelper.QuizPinkColor, HorizontalOptions = LayoutOptions.Center },
        CreateText(AppResources.LookingForOpponent));
    }

    /// <summary>
    /// Starts looking for an opponent once the popup shows.
    /// </summary>
    protected override void OnShown()
    {
      FindChallenge();
    }

    /// <summary>
    /// The popup closes with the answer. A failed request is retried once after the user's
    /// choice; a second failure, or one without a response, ends at the generic error.
    /// </summary>
    private void FindChallenge(bool retried = false)
    {
      ApiHelper.GetRandomChallenge(QuizHelper.QuizGameId, (isSuccess, response) =>
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          Close();
          if (isSuccess && response is Challenge challenge)
          {
            page.Navigation.PushAsync(new ChallengePage(challenge), false);
          }
          else if (retried || response == null)
          {
            Utils.DisplaySomethingWentWrongDialog(page);
          }
          else
          {
            Utils.RequestUnsuccesful(response, retried, page,
              () => Retry(true),
              () => Utils.DisplaySomethingWentWrongDialog(page),
              () => Retry(false));
          }
        });
      });
    }

    private void Retry(bool retried)
    {
      PopupNavigation.Instance.PushAsync(this, false);
      FindChallenge(retried);
    }
  }
}
