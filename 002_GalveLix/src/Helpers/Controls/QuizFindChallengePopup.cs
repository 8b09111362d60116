using System.Linq;
using GalveLix.Models;
using GalveLix.Resx;
using GalveLix.Screens.Quizwanie;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// Shown while the server looks for a random opponent; the challenge it finds opens in a
  /// ChallengePage.
  /// </summary>
  public class QuizFindChallengePopup : PopupPage
  {
    private readonly Page page;

    private readonly Label info;

    public QuizFindChallengePopup(Page page)
    {
      this.page = page;
      BackgroundColor = Color.FromRgba(0, 0, 0, 0.6);
      CloseWhenBackgroundIsClicked = false;

      info = new Label
      {
        Text = AppResources.LookingForOpponent,
        FontSize = 18,
        FontFamily = ThemeHelper.QuizFont,
        TextColor = Color.White,
        HorizontalTextAlignment = TextAlignment.Center
      };

      Content = new Frame
      {
        Margin = new Thickness(24),
        Padding = new Thickness(16),
        CornerRadius = 16,
        HasShadow = true,
        BackgroundColor = ThemeHelper.QuizDarkCrimsonColor,
        VerticalOptions = LayoutOptions.Center,
        Content = new StackLayout
        {
          Spacing = 16,
          Children =
          {
            new ActivityIndicator { IsRunning = true, Color = ThemeHelper.QuizPinkColor, HorizontalOptions = LayoutOptions.Center },
            info
          }
        }
      };
    }

    /// <summary>
    /// Shows the popup and starts looking for an opponent.
    /// </summary>
    public void Show(bool animate = true)
    {
      PopupNavigation.Instance.PushAsync(this, animate);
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

    private void Close()
    {
      if (PopupNavigation.Instance.PopupStack.Contains(this))
      {
        PopupNavigation.Instance.RemovePageAsync(this);
      }
    }
  }
}
