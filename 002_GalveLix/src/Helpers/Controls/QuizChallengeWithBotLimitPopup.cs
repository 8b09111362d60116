using System.Linq;
using GalveLix.Resx;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// Tells the user that the games against the bot are used up. It shows over whichever page is
  /// on top, so the page given is not kept.
  /// </summary>
  public class QuizChallengeWithBotLimitPopup : PopupPage
  {
    private readonly Label info;
    private readonly Button closeButton;

    public QuizChallengeWithBotLimitPopup(Page page)
    {
      BackgroundColor = Color.FromRgba(0, 0, 0, 0.6);

      info = new Label
      {
        Text = AppResources.ChallengeWithBotLimit,
        FontSize = 18,
        FontFamily = ThemeHelper.QuizFont,
        TextColor = Color.White,
        HorizontalTextAlignment = TextAlignment.Center
      };
      closeButton = new Button
      {
        Text = AppResources.Close,
        FontFamily = ThemeHelper.QuizBoldFont,
        TextColor = Color.White,
        BackgroundColor = ThemeHelper.QuizPinkColor,
        HorizontalOptions = LayoutOptions.Center
      };
      closeButton.Clicked += (s, e) => Close();

      Content = new Frame
      {
        Margin = new Thickness(24),
        Padding = new Thickness(16),
        CornerRadius = 16,
        HasShadow = true,
        BackgroundColor = ThemeHelper.QuizDarkCrimsonColor,
        VerticalOptions = LayoutOptions.Center,
        Content = new StackLayout { Spacing = 16, Children = { info, closeButton } }
      };
    }

    public void Show(bool animate = true)
    {
      PopupNavigation.Instance.PushAsync(this, animate);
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
