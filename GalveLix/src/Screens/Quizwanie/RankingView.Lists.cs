/*
 * Feeds the ranking view from QuizHelper's static data and keeps exactly one of its three
 * containers visible. Refresh can be called repeatedly, since it swaps the lists' sources each
 * time. InitTabs wires the tab buttons and opens the global ranking. The row template builds
 * restaurant rows in code.
 */
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using GalveLix.Models;
using GalveLix.Screens.Common;
using Xamarin.Forms;

namespace GalveLix.Screens.Quizwanie
{
    /// <summary>
    /// The ranking view's data: the global and restaurant rankings and the user's stats from
    /// QuizHelper, and the three tab buttons that switch between them.
    /// </summary>
    public partial class RankingView : ContentView
    {
        /// <summary>
        /// These controls must be set before InitTabs or Refresh runs, as both use them without
        /// null checks.
        /// </summary>
        private CustomButton btnGlobal, btnRestaurants, btnStats;
        private ScrollView statsContainer;
        private Label achivementsCount, globalRankingHeader;
        private BoxView fixForFrameSize;
        private StackLayout rankingContainer, restaurantsContainer;
        private CustomListView globalRankingList, restaurantsRankingList;

        /// <summary>
        /// Button texts come from Translate by key. The global ranking header reuses the
        /// GlobalPosition text of its tab.
        /// </summary>
        private void InitTabs()
        {
            btnGlobal.ButtonText = Translate("GlobalPosition");
            btnRestaurants.ButtonText = Translate("RestaurantsRanking");
            btnStats.ButtonText = Translate("Stats");
            globalRankingHeader.Text = Translate("GlobalPosition");
            // Each button shows its own container, and ShowTab disables that button, so tapping
            // the open tab cannot happen.
            btnGlobal.SetBtnAction(() => ShowTab(rankingContainer));
            btnRestaurants.SetBtnAction(() => ShowTab(restaurantsContainer));
            btnStats.SetBtnAction(() => ShowTab(statsContainer));
            ShowTab(rankingContainer);
        }

        /// <summary>
        /// Loads the rankings and stats of the game QuizHelper holds.
        /// </summary>
        public void Refresh()
        {
            // ItemsSource is replaced on every call, so the lists show whatever QuizHelper holds
            // at that moment.
            globalRankingList.ItemsSource = QuizHelper.GlobalRanking;
            restaurantsRankingList.ItemsSource = QuizHelper.RestaurantsRanking;
            statsContainer.BindingContext = QuizHelper.Stats;
            // Reads "earned/total". For example, 3 earned of 10 gives "3/10".
            achivementsCount.Text = $"{QuizHelper.Stats.UserAchievementsCount}/{QuizHelper.Stats.AchievementsCount}";
        }

        /// <summary>
        /// Shows one tab's content; its button is the one disabled.
        /// </summary>
        private void ShowTab(View tab)
        {
            // Each flag is computed on its own. A view that is none of the three hides all
            // containers and leaves all three buttons enabled.
            rankingContainer.IsVisible = tab == rankingContainer;
            restaurantsContainer.IsVisible = tab == restaurantsContainer;
            statsContainer.IsVisible = tab == statsContainer;
            btnGlobal.SetBtnEnabled(tab != rankingContainer);
            btnRestaurants.SetBtnEnabled(tab != restaurantsContainer);
            btnStats.SetBtnEnabled(tab != statsContainer);
        }

        /// <summary>
        /// Clearing the selection stops the row staying highlighted and lets the same row be tapped
        /// again. These four handlers do nothing else.
        /// </summary>
        private void RankingGlobalPossitionTapped(object sender, ItemTappedEventArgs e)
        {
            globalRankingList.SelectedItem = null;
        }

        private void RankingLocalPossitionTapped(object sender, ItemTappedEventArgs e)
        {
            restaurantsRankingList.SelectedItem = null;
        }

        /// <summary>
        /// Setting null raises the selection event once more with a null item. That second call
        /// finds the selection already null and changes nothing.
        /// </summary>
        private void RankingGlobalPossitionSelected(object sender, SelectedItemChangedEventArgs e)
        {
            globalRankingList.SelectedItem = null;
        }

        private void RankingLocalPossitionSelected(object sender, SelectedItemChangedEventArgs e)
        {
            restaurantsRankingList.SelectedItem = null;
        }

        /// <summary>
        /// One restaurant row: position, name and total points.
        /// </summary>
        private sealed class RestaurantsRankingItemTemplate
        {
            internal RankingView root;
            internal object[] parentValues;

            /// <summary>
            /// Builds a new cell each time it is called. Its bindings resolve against the row's
            /// QuizRestaurant.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var position = new Label { FontFamily = ThemeHelper.QuizBoldFont, FontAttributes = FontAttributes.Bold, TextColor = ThemeHelper.QuizOutlineColor, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 0, 12, 0) };
                // The format appends a dot, so position 3 shows as "3.".
                position.SetBinding(Label.TextProperty, new Binding(nameof(QuizRestaurant.Position), BindingMode.Default, null, null, "{0}."));
                var name = new Label { FontFamily = ThemeHelper.QuizBoldFont, TextColor = Color.White, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.TailTruncation };
                name.SetBinding(Label.TextProperty, nameof(QuizRestaurant.RestaurantName));
                var points = new Label { FontFamily = ThemeHelper.QuizBoldFont, FontAttributes = FontAttributes.Bold, TextColor = Color.White, VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.End };
                points.SetBinding(Label.TextProperty, nameof(QuizRestaurant.TotalPoints));

                // The position and points columns size to their text, and the name takes the rest,
                // cut off at the end when too long.
                var row = new Grid { Padding = new Thickness(16, 0), ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Auto } } };
                row.Children.Add(position, 0, 0);
                row.Children.Add(name, 1, 0);
                row.Children.Add(points, 2, 0);

                // The dark inner frame sits inside the outer frame that carries the outline
                // colour. Both use radius 14, so their corners line up.
                var inner = new Frame { HasShadow = false, CornerRadius = 14f, Padding = new Thickness(0), BackgroundColor = ThemeHelper.QuizPrimaryDarkColor, Content = row };
                var outer = new CustomFrame { HasShadow = false, CornerRadius = 14f, Padding = new Thickness(0), Margin = new Thickness(0, 2), OutlineColor = ThemeHelper.QuizOutlineColor, BackgroundColor = Color.Transparent, Content = inner };
                // The wrapping grid's 2-unit padding puts space around the outlined frame inside
                // the cell.
                return new ViewCell { View = new Grid { Padding = new Thickness(2), Children = { outer } } };
            }
        }
    }
}
