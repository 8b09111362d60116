using System.Linq;
using FFImageLoading.Forms;
using GalveLix.Models;
using GalveLix.Resx;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// Asks whether to challenge the chosen user. Confirmed, the invitation is sent; once the
  /// server has it the popup closes and "invitationSentFromPopup" is sent.
  /// </summary>
  public class ChallengeInvitationPopup : PopupPage
  {
    private readonly Page page;
    private readonly QuizUser user;

    private readonly CachedImage avatar;
    private readonly Label question;
    private readonly Button confirmButton;
    private readonly Button cancelButton;

    public ChallengeInvitationPopup(Page page, QuizUser user)
    {
      this.page = page;
      this.user = user;
      BackgroundColor = Color.FromRgba(0, 0, 0, 0.6);

      avatar = new CachedImage
      {
        Source = user.AvatarUrl,
        WidthRequest = 96,
        HeightRequest = 96,
        HorizontalOptions = LayoutOptions.Center,
        BackgroundColor = Color.Transparent
      };
      question = new Label
      {
        Text = string.Format(AppResources.ChallengeInvitationQuestion, user.Nickname),
        FontSize = 18,
        FontFamily = ThemeHelper.QuizFont,
        TextColor = Color.White,
        HorizontalTextAlignment = TextAlignment.Center
      };
      confirmButton = new Button
      {
        Text = AppResources.Invite,
        FontFamily = ThemeHelper.QuizBoldFont,
        TextColor = Color.White,
        BackgroundColor = ThemeHelper.QuizPinkColor,
        HorizontalOptions = LayoutOptions.FillAndExpand
      };
      confirmButton.Clicked += (s, e) => SendInvitation();
      cancelButton = new Button
      {
        Text = AppResources.Cancel,
        FontFamily = ThemeHelper.QuizBoldFont,
        TextColor = Color.White,
        BackgroundColor = ThemeHelper.QuizPrimaryDarkColor,
        HorizontalOptions = LayoutOptions.FillAndExpand
      };
      cancelButton.Clicked += (s, e) => Close();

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
            avatar,
            question,
            new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 12, Children = { cancelButton, confirmButton } }
          }
        }
      };
    }

    public void Show(bool animate = true)
    {
      PopupNavigation.Instance.PushAsync(this, animate);
    }

    /// <summary>
    /// A failed request is retried once after the user's choice; a second failure, or one
    /// without a response, ends at the generic error.
    /// </summary>
    private void SendInvitation(bool retried = false)
    {
      confirmButton.IsEnabled = false;
      cancelButton.IsEnabled = false;
      ApiHelper.SendInvitation(QuizHelper.QuizGameId, user.UserId, (isSuccess, response) =>
      {
        Device.BeginInvokeOnMainThread(() =>
        {
          Close();
          if (isSuccess)
          {
            MessagingCenter.Send(this, "invitationSentFromPopup");
          }
          else if (retried || response == null)
          {
            Utils.DisplaySomethingWentWrongDialog(page);
          }
          else
          {
            Utils.RequestUnsuccesful(response, retried, page,
              () => SendInvitation(true),
              () => Utils.DisplaySomethingWentWrongDialog(page),
              () => SendInvitation());
          }
        });
      });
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
