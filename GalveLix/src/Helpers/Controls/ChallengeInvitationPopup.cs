using FFImageLoading.Forms;
using GalveLix.Models;
using GalveLix.Resx;
using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// Asks whether to challenge the chosen user. Confirmed, the invitation is sent; once the
  /// server has it the popup closes and "invitationSentFromPopup" is sent.
  /// </summary>
  public class ChallengeInvitationPopup : QuizPopupPage
  {
    private readonly Page page;
    private readonly QuizUser user;

    private readonly CachedImage avatar;
    private readonly Button confirmButton;
    private readonly Button cancelButton;

    public ChallengeInvitationPopup(Page page, QuizUser user)
    {
      this.page = page;
      this.user = user;

      avatar = new CachedImage
      {
        Source = user.AvatarUrl,
        WidthRequest = 96,
        HeightRequest = 96,
        HorizontalOptions = LayoutOptions.Center,
        BackgroundColor = Color.Transparent
      };
      confirmButton = CreateButton(AppResources.Invite, ThemeHelper.QuizPinkColor, LayoutOptions.FillAndExpand);
      confirmButton.Clicked += (s, e) => SendInvitation();
      cancelButton = CreateButton(AppResources.Cancel, ThemeHelper.QuizPrimaryDarkColor, LayoutOptions.FillAndExpand);
      cancelButton.Clicked += (s, e) => Close();

      SetCard(avatar, CreateText(string.Format(AppResources.ChallengeInvitationQuestion, user.Nickname)),
        new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 12, Children = { cancelButton, confirmButton } });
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
  }
}
