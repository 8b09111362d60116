/*
 * Shows notifications as rounded cards built by CreateCell. Each card binds title, text, scheduled
 * date and opacity to its model and has a delete button. Init stores the page and the list.
 * SetDataset keeps that same list as both the item source and the basis for UnreadCount. A tap
 * opens a new NotificationPopup over the page. Delete hands the row's id to the callback given to
 * SetOnDeleteMessegeCallback, and the caller does the actual removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalveLix.Resx;
using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// The user's notifications: title, text and date, read ones dimmed, each with a delete button.
  /// A tapped notification opens in a NotificationPopup.
  /// </summary>
  public class NotificationList : ListView
  {
    /// <summary>
    /// This is set by Init and is the page each tapped notification's popup opens over.
    /// </summary>
    private Page page;
    /// <summary>
    /// The list starts empty, so UnreadCount is 0 before any data is set.
    /// </summary>
    private List<GalveLix.Models.Notification> notifications = new List<GalveLix.Models.Notification>();
    /// <summary>
    /// The callback stays null until set, and until then delete buttons do nothing.
    /// </summary>
    private Action<int> onDeleteMessage;

    public NotificationList()
    {
      ItemTemplate = new DataTemplate(CreateCell);
      HasUnevenRows = true;
      SeparatorVisibility = SeparatorVisibility.None;
      BackgroundColor = Color.Transparent;
      IsPullToRefreshEnabled = true;
      ItemTapped += OnItemTapped;
    }

    /// <summary>
    /// How many of the shown notifications are unread.
    /// </summary>
    public int UnreadCount
    {
      // The count is recomputed on every read, so ReadOn flags changed after display are included.
      // For example, three notifications with one read give 2.
      get { return notifications.Count(notification => !notification.ReadOn); }
    }

    /// <summary>
    /// Shows the notifications; page is the one the tapped notification's popup opens over.
    /// </summary>
    public void Init(Page page, List<GalveLix.Models.Notification> notifications)
    {
      this.page = page;
      SetDataset(notifications);
    }

    public void SetDataset(List<GalveLix.Models.Notification> notifications)
    {
      // The same list reference backs both the rows and UnreadCount, so the two always describe
      // the same items.
      this.notifications = notifications;
      ItemsSource = notifications;
    }

    /// <summary>
    /// What a row's delete button does, given the notification's id.
    /// </summary>
    public void SetOnDeleteMessegeCallback(Action<int> callback)
    {
      onDeleteMessage = callback;
    }

    private void OnItemTapped(object sender, ItemTappedEventArgs e)
    {
      if (e.Item is GalveLix.Models.Notification notification)
      {
        // A new popup is built for every tap.
        new Notification.NotificationPopup(page, notification).Show();
      }
      SelectedItem = null;
    }

    private object CreateCell()
    {
      var title = new Label
      {
        FontAttributes = FontAttributes.Bold,
        FontSize = ThemeHelper.AppFontSize,
        TextColor = ThemeHelper.AppFontColor,
        FontFamily = ThemeHelper.AppFontFamily,
        LineBreakMode = LineBreakMode.TailTruncation
      };
      title.SetBinding(Label.TextProperty, nameof(GalveLix.Models.Notification.Title));

      var body = new Label
      {
        FontSize = ThemeHelper.AppFontSize - 2,
        TextColor = ThemeHelper.AppFontColor,
        FontFamily = ThemeHelper.AppFontFamily,
        MaxLines = 3,
        LineBreakMode = LineBreakMode.TailTruncation
      };
      body.SetBinding(Label.TextProperty, nameof(GalveLix.Models.Notification.Body));

      var date = new Label
      {
        FontSize = ThemeHelper.AppFontSize - 4,
        TextColor = ThemeHelper.AccentColor,
        FontFamily = ThemeHelper.AppFontFamily
      };
      // "{0:g}" is the current culture's general short pattern, a short date followed by a short
      // time.
      date.SetBinding(Label.TextProperty, new Binding(nameof(GalveLix.Models.Notification.ScheduledOn), stringFormat: "{0:g}"));

      var delete = new Button
      {
        StyleId = "deleteButton",
        Text = AppResources.Delete,
        TextColor = ThemeHelper.AccentColor,
        BackgroundColor = Color.Transparent,
        VerticalOptions = LayoutOptions.Center
      };
      // The id comes from the button's BindingContext, which it inherits from the cell's
      // notification.
      delete.Clicked += (s, e) => onDeleteMessage?.Invoke(((GalveLix.Models.Notification)((Button)s).BindingContext).Id);

      var texts = new StackLayout { Spacing = 2, Children = { title, body, date } };
      var layout = new Grid { ColumnSpacing = 8 };
      layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
      // The auto column is sized to the button, and the star column gives the texts the rest of
      // the width.
      layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
      layout.Children.Add(texts, 0, 0);
      layout.Children.Add(delete, 1, 0);

      var frame = new Frame
      {
        Margin = new Thickness(8, 4),
        Padding = new Thickness(12, 8),
        CornerRadius = 8,
        HasShadow = false,
        BackgroundColor = ThemeHelper.PrimaryDarkColor,
        Content = layout
      };
      // The model's Opacity applies to the whole card, delete button included.
      frame.SetBinding(OpacityProperty, nameof(GalveLix.Models.Notification.Opacity));

      return new ViewCell { View = frame };
    }
  }
}
