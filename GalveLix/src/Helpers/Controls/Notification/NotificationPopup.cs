/*
 * The constructor builds the card from the notification's fields and hides the image and link when
 * their URLs are empty. Show pushes the popup and, for an unread notification, fetches it through
 * ApiHelper. On success, ReadOn is set and the message is sent on the main thread. Tapping the
 * link closes the popup and opens the URL full screen on the given page's navigation stack.
 */
using System.Linq;
using FFImageLoading.Forms;
using GalveLix.Resx;
using GalveLix.Screens;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace GalveLix.Helpers.Controls.Notification
{
  /// <summary>
  /// One notification over the page: its title, image, text and link. An unread one is marked
  /// read once shown, and "NotificationRead" is sent.
  /// </summary>
  public class NotificationPopup : PopupPage
  {
    /// <summary>
    /// This is the page whose navigation stack the link opens on.
    /// </summary>
    private readonly Page page;
    private readonly GalveLix.Models.Notification notification;

    private readonly Label title;
    private readonly CachedImage image;
    private readonly Label body;
    private readonly Label link;
    private readonly Button closeButton;

    public NotificationPopup(Page page, GalveLix.Models.Notification notification)
    {
      this.page = page;
      this.notification = notification;
      // The backdrop is black at 60 percent opacity and dims the page behind.
      BackgroundColor = Color.FromRgba(0, 0, 0, 0.6);

      title = new Label
      {
        Text = notification.Title,
        FontAttributes = FontAttributes.Bold,
        FontSize = ThemeHelper.AppFontSize + 2,
        TextColor = ThemeHelper.AppFontColor,
        FontFamily = ThemeHelper.AppFontFamily
      };
      image = new CachedImage
      {
        Source = notification.ImageUrl,
        IsVisible = !string.IsNullOrEmpty(notification.ImageUrl),
        Aspect = Aspect.AspectFit,
        HeightRequest = 160
      };
      body = new Label
      {
        Text = notification.Body,
        FontSize = ThemeHelper.AppFontSize,
        TextColor = ThemeHelper.AppFontColor,
        FontFamily = ThemeHelper.AppFontFamily
      };
      // Without a description the raw URL is shown. Because the label is hidden when UrlContent is
      // empty, OpenLink is only reached when there is a URL.
      link = new Label
      {
        Text = string.IsNullOrEmpty(notification.UrlDescription) ? notification.UrlContent : notification.UrlDescription,
        IsVisible = !string.IsNullOrEmpty(notification.UrlContent),
        FontSize = ThemeHelper.AppFontSize,
        TextColor = ThemeHelper.AccentColor,
        TextDecorations = TextDecorations.Underline
      };
      link.GestureRecognizers.Add(Utils.CreateTapGestureRecognizer(OpenLink));
      closeButton = new Button
      {
        Text = AppResources.Close,
        TextColor = ThemeHelper.AppFontColor,
        BackgroundColor = ThemeHelper.AccentColor,
        HorizontalOptions = LayoutOptions.End
      };
      closeButton.Clicked += (s, e) => Close();

      Content = new Frame
      {
        Margin = new Thickness(24),
        Padding = new Thickness(16),
        CornerRadius = 8,
        HasShadow = true,
        BackgroundColor = ThemeHelper.PrimaryDarkColor,
        VerticalOptions = LayoutOptions.Center,
        Content = new ScrollView
        {
          Content = new StackLayout { Spacing = 12, Children = { title, image, body, link, closeButton } }
        }
      };
    }

    /// <summary>
    /// Shows the popup; an unread notification is then marked read.
    /// </summary>
    public void Show(bool animate = true)
    {
      PopupNavigation.Instance.PushAsync(this, animate);
      // Only unread notifications trigger the extra request.
      if (!notification.ReadOn)
      {
        MarkRead();
      }
    }

    private void MarkRead()
    {
      // The server marks a notification read when it is fetched.
      ApiHelper.GetNotification(notification.Id, (isSuccess, response) =>
      {
        // A failure is ignored: ReadOn stays false, so the next Show tries again.
        if (isSuccess)
        {
          // The state change and the message run on the main thread, wherever the callback
          // arrives.
          Device.BeginInvokeOnMainThread(() =>
          {
            notification.ReadOn = true;
            MessagingCenter.Send(this, "NotificationRead");
          });
        }
      });
    }

    private void OpenLink()
    {
      // Closing first keeps the popup from staying over the page that opens.
      Close();
      page.Navigation.PushAsync(new WebFullscreenMediaPage(notification.UrlContent, link.Text));
    }

    private void Close()
    {
      // The check makes a second Close, such as after OpenLink, do nothing.
      if (PopupNavigation.Instance.PopupStack.Contains(this))
      {
        PopupNavigation.Instance.RemovePageAsync(this);
      }
    }
  }
}
