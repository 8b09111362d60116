using GalveLix.Resx;
using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// Tells the user that the games against the bot are used up. It shows over whichever page is
  /// on top, so the page given is not kept.
  /// </summary>
  public class QuizChallengeWithBotLimitPopup : QuizPopupPage
  {
    public QuizChallengeWithBotLimitPopup(Page page)
    {
      var closeButton = CreateButton(AppResources.Close, ThemeHelper.QuizPinkColor, LayoutOptions.Center);
      closeButton.Clicked += (s, e) => Close();
      SetCard(CreateText(AppResources.ChallengeWithBotLimit), closeButton);
    }
  }
}
