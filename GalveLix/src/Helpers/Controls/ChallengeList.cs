/*
 * Lists challenges as fixed-height rounded cards, each built by CreateCell and bound to its
 * Challenge. Init stores the page and sets the items. A tap pushes a ChallengePage onto that
 * page's navigation stack without animation, then clears the selection.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using GalveLix.Models;
using GalveLix.Screens.Quizwanie;
using Xamarin.Forms;

namespace GalveLix.Helpers.Controls
{
  /// <summary>
  /// The user's challenges: the opponent's avatar and nickname and the challenge's status. A
  /// tapped challenge opens in a ChallengePage.
  /// </summary>
  public class ChallengeList : ListView
  {
    /// <summary>
    /// Set by Init, which must run before a tap, because OnItemTapped navigates through this page.
    /// </summary>
    private ContentPage page;

    public ChallengeList(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
    {
      // CreateCell runs for each cell the list needs, and the cell's binding context becomes its
      // Challenge, which the bindings below read.
      ItemTemplate = new DataTemplate(CreateCell);
      // Rows are a fixed height, since HasUnevenRows is left off.
      RowHeight = 80;
      SeparatorVisibility = SeparatorVisibility.None;
      BackgroundColor = Color.Transparent;
      ItemTapped += OnItemTapped;
    }

    /// <summary>
    /// Shows the challenges; page is the one the tapped challenge opens from.
    /// </summary>
    public void Init(ContentPage page, List<Challenge> challenges)
    {
      this.page = page;
      SetDataset(challenges);
    }

    public void SetDataset(List<Challenge> challenges)
    {
      ItemsSource = challenges;
    }

    private void OnItemTapped(object sender, ItemTappedEventArgs e)
    {
      if (e.Item is Challenge challenge)
      {
        page.Navigation.PushAsync(new ChallengePage(challenge), false);
      }
      // Clearing the selection removes the highlight and lets the same row be tapped again.
      SelectedItem = null;
    }

    private object CreateCell()
    {
      var avatar = new CachedImage
      {
        WidthRequest = 56,
        HeightRequest = 56,
        Aspect = Aspect.AspectFit,
        BackgroundColor = Color.Transparent,
        VerticalOptions = LayoutOptions.Center
      };
      // The binding path goes through OpponentUser, so a challenge without an opponent leaves the
      // image empty.
      avatar.SetBinding(CachedImage.SourceProperty, "OpponentUser.AvatarUrl");

      var nickname = new Label
      {
        FontSize = 16,
        FontAttributes = FontAttributes.Bold,
        FontFamily = ThemeHelper.QuizBoldFont,
        TextColor = Color.White,
        LineBreakMode = LineBreakMode.TailTruncation
      };
      nickname.SetBinding(Label.TextProperty, "OpponentUser.Nickname");

      var status = new Label
      {
        FontSize = 14,
        FontFamily = ThemeHelper.QuizFont,
        TextColor = ThemeHelper.QuizPinkColor,
        LineBreakMode = LineBreakMode.TailTruncation
      };
      status.SetBinding(Label.TextProperty, nameof(Challenge.StatusInfo));

      var layout = new Grid { ColumnSpacing = 12 };
      // The first column matches the 56-unit avatar. The star column takes the remaining width,
      // where long nicknames and statuses are cut at the tail.
      layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(56) });
      layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
      layout.Children.Add(avatar, 0, 0);
      layout.Children.Add(new StackLayout { Spacing = 2, VerticalOptions = LayoutOptions.Center, Children = { nickname, status } }, 1, 0);

      return new ViewCell
      {
        View = new Frame
        {
          Margin = new Thickness(12, 4),
          Padding = new Thickness(8, 4),
          CornerRadius = 14,
          HasShadow = false,
          BackgroundColor = ThemeHelper.QuizDarkCrimsonColor,
          Content = layout
        }
      };
    }
  }
}
