/*
 * Builds the quiz ranking screen in code. Three tab buttons sit in the top grid row. Three content
 * areas share the second row: a stats scroll view that starts hidden, a global ranking list and a
 * restaurants ranking list. Shared styles and converters are put into Resources before any child
 * is created. Stats values come from bindings on the inherited binding context.
 */
using FFImageLoading.Forms;
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using GalveLix.Screens.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens.Quizwanie
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RankingView : ContentView
    {
        public RankingView()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so every field it assigns already exists.
            InitTabs();
        }

        /// <summary>
        /// Order matters: Resources is assigned before any child is built, because the global
        /// ranking rows look their converters up in the Resources of the elements in parentValues.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();

            var imageContainerStyle = new Style(typeof(Frame));
            imageContainerStyle.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(4, 4, 0, 4) });
            imageContainerStyle.Setters.Add(new Setter { Property = Frame.CornerRadiusProperty, Value = 0f });
            imageContainerStyle.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = false });
            imageContainerStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 64d });
            imageContainerStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 120d });
            imageContainerStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            resources.Add("ImageContainerStyle", imageContainerStyle);

            var imageStyle = new Style(typeof(CachedImage));
            imageStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            imageStyle.Setters.Add(new Setter { Property = CachedImage.DownsampleToViewSizeProperty, Value = true });
            resources.Add("ImageStyle", imageStyle);

            var buttonFrame = new Style(typeof(Frame));
            buttonFrame.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0) });
            buttonFrame.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 48d });
            buttonFrame.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0) });
            buttonFrame.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = ThemeHelper.AccentColor });
            buttonFrame.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
            buttonFrame.Setters.Add(new Setter { Property = Frame.CornerRadiusProperty, Value = 4f });
            buttonFrame.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = true });
            resources.Add("ButtonFrame", buttonFrame);

            var infoFrame = new Style(typeof(Frame)) { BasedOn = buttonFrame };
            infoFrame.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.FromHex("#f5deb3") });
            infoFrame.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = -1d });
            resources.Add("InfoFrame", infoFrame);

            var statsLabelStyle = new Style(typeof(Label));
            statsLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            statsLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.White });
            statsLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            statsLabelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            statsLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = ThemeHelper.QuizBoldFont });
            statsLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0) });
            resources.Add("StatsLabelStyle", statsLabelStyle);

            var statsLabelDescription = new Style(typeof(Label)) { BasedOn = statsLabelStyle };
            statsLabelDescription.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand });
            statsLabelDescription.Setters.Add(new Setter { Property = Grid.ColumnProperty, Value = 0 });
            resources.Add("StatsLabelDescription", statsLabelDescription);

            var statsStar = new Style(typeof(CachedImage));
            statsStar.Setters.Add(new Setter { Property = Grid.ColumnProperty, Value = 1 });
            statsStar.Setters.Add(new Setter { Property = CachedImage.DownsampleToViewSizeProperty, Value = true });
            statsStar.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            statsStar.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 12d });
            statsStar.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 8, 0, 8) });
            statsStar.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            statsStar.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            statsStar.Setters.Add(new Setter { Property = CachedImage.SourceProperty, Value = new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("ic_star_green") });
            resources.Add("StatsStar", statsStar);

            var statsLabelValue = new Style(typeof(Label)) { BasedOn = statsLabelStyle };
            statsLabelValue.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Start });
            statsLabelValue.Setters.Add(new Setter { Property = Grid.ColumnProperty, Value = 2 });
            resources.Add("StatsLabelValue", statsLabelValue);

            var buttonStyle = new Style(typeof(CustomButton));
            buttonStyle.Setters.Add(new Setter { Property = CustomButton.EnabledColorProperty, Value = ThemeHelper.QuizPrimaryDarkColor });
            buttonStyle.Setters.Add(new Setter { Property = CustomButton.PressedColorProperty, Value = ThemeHelper.QuizPrimaryColor });
            buttonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
            buttonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 42d });
            resources.Add("ButtonStyle", buttonStyle);

            resources.Add("rccuInvert", new RankingColorIfCurrentUser());
            resources.Add("rocuInvert", new RankingOutlineColorIfCurrentUser());
            resources.Add("rpcuInvert", new RankingPosColorIfCurrentUser());
            resources.Add("StringNullOrEmptyBoolConverter", new StringNullOrEmptyBoolConverter());
            Resources = resources;

            var layoutGrid = new Grid { Padding = new Thickness(12, 32, 12, 0) };
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(64) });
            layoutGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var buttonsLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 20),
                Spacing = 12,
                Orientation = StackOrientation.Horizontal
            };
            Grid.SetRow(buttonsLayout, 0);

            btnGlobal = CreateTabButton(buttonStyle);
            btnRestaurants = CreateTabButton(buttonStyle);
            btnStats = CreateTabButton(buttonStyle);
            buttonsLayout.Children.Add(btnGlobal);
            buttonsLayout.Children.Add(btnRestaurants);
            buttonsLayout.Children.Add(btnStats);
            layoutGrid.Children.Add(buttonsLayout);

            statsContainer = new ScrollView { IsVisible = false };
            Grid.SetRow(statsContainer, 1);

            var statsLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };

            var statsHeader = CreateHeaderLabel();
            statsHeader.Text = Translate("Stats");
            statsLayout.Children.Add(statsHeader);

            var statsGrid = new Grid
            {
                Padding = new Thickness(20),
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.Fill
            };
            statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(12) });
            statsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            for (int i = 0; i < 5; i++)
            {
                statsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(28) });
            }
            statsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(36) });

            AddStatsRow(statsGrid, 0, "ChallengesPlayed", "PlayedChallenges", statsLabelDescription, statsStar, statsLabelValue);
            AddStatsRow(statsGrid, 1, "ChallengesWon", "WonChallenges", statsLabelDescription, statsStar, statsLabelValue);
            AddStatsRow(statsGrid, 2, "ChallengesLost", "LostChallenges", statsLabelDescription, statsStar, statsLabelValue);
            AddStatsRow(statsGrid, 3, "ChallengesMostWinsInRow", "BestWonChallengesStrike", statsLabelDescription, statsStar, statsLabelValue);
            AddStatsRow(statsGrid, 4, "ChallengesMostLosesInRow", "BestLostChallengesStrike", statsLabelDescription, statsStar, statsLabelValue);

            var achievementsDescription = new Label
            {
                Margin = new Thickness(0, 8, 0, 0),
                Text = Translate("CompletedAchievements"),
                Style = statsLabelDescription
            };
            Grid.SetRow(achievementsDescription, 5);
            statsGrid.Children.Add(achievementsDescription);

            var achievementsStar = new CachedImage
            {
                Margin = new Thickness(0, 16, 0, 8),
                Style = statsStar
            };
            Grid.SetRow(achievementsStar, 5);
            statsGrid.Children.Add(achievementsStar);

            achivementsCount = new Label
            {
                Margin = new Thickness(0, 8, 0, 0),
                Text = "0/0",
                Style = statsLabelValue
            };
            Grid.SetRow(achivementsCount, 5);
            statsGrid.Children.Add(achivementsCount);

            var statsInnerFrame = new Frame
            {
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = -1,
                WidthRequest = 200,
                CornerRadius = 14,
                BackgroundColor = ThemeHelper.QuizDarkCrimsonColor,
                Content = statsGrid
            };

            var statsOuterFrame = new CustomFrame
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = -1,
                WidthRequest = 200,
                HasShadow = false,
                CornerRadius = 14,
                OutlineColor = ThemeHelper.QuizOutlineColor,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(2, -2),
                Padding = new Thickness(0),
                Content = statsInnerFrame
            };
            Grid.SetRow(statsOuterFrame, 0);
            statsLayout.Children.Add(statsOuterFrame);

            fixForFrameSize = new BoxView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
            statsLayout.Children.Add(fixForFrameSize);

            statsContainer.Content = statsLayout;
            layoutGrid.Children.Add(statsContainer);

            rankingContainer = new StackLayout { Spacing = 0 };
            Grid.SetRow(rankingContainer, 1);

            globalRankingHeader = CreateHeaderLabel();
            rankingContainer.Children.Add(globalRankingHeader);

            globalRankingList = new CustomListView(ListViewCachingStrategy.RecycleElement);
            globalRankingList.SetValue(CustomListView.VerticalScrollBarVisibleProperty, false);
            globalRankingList.HorizontalOptions = LayoutOptions.FillAndExpand;
            globalRankingList.SeparatorVisibility = SeparatorVisibility.None;
            globalRankingList.BackgroundColor = Color.Transparent;
            globalRankingList.ItemTapped += RankingGlobalPossitionTapped;
            globalRankingList.ItemSelected += RankingGlobalPossitionSelected;
            globalRankingList.IsPullToRefreshEnabled = false;
            globalRankingList.RowHeight = 60;

            var globalRankingLoader = new GlobalRankingItemTemplate { root = this };
            var globalRankingTemplate = new DataTemplate(globalRankingLoader.LoadDataTemplate);
            globalRankingLoader.parentValues = new object[] { globalRankingTemplate, globalRankingList, rankingContainer, layoutGrid, this };
            globalRankingList.ItemTemplate = globalRankingTemplate;
            rankingContainer.Children.Add(globalRankingList);
            layoutGrid.Children.Add(rankingContainer);

            restaurantsContainer = new StackLayout { Spacing = 0 };
            Grid.SetRow(restaurantsContainer, 1);

            var restaurantsHeader = CreateHeaderLabel();
            restaurantsHeader.Text = Translate("RestaurantsRanking");
            restaurantsContainer.Children.Add(restaurantsHeader);

            restaurantsRankingList = new CustomListView(ListViewCachingStrategy.RecycleElement);
            restaurantsRankingList.SetValue(CustomListView.VerticalScrollBarVisibleProperty, false);
            restaurantsRankingList.HorizontalOptions = LayoutOptions.FillAndExpand;
            restaurantsRankingList.SeparatorVisibility = SeparatorVisibility.None;
            restaurantsRankingList.BackgroundColor = Color.Transparent;
            restaurantsRankingList.ItemTapped += RankingLocalPossitionTapped;
            restaurantsRankingList.ItemSelected += RankingLocalPossitionSelected;
            restaurantsRankingList.IsPullToRefreshEnabled = false;

            var restaurantsRankingLoader = new RestaurantsRankingItemTemplate { root = this };
            var restaurantsRankingTemplate = new DataTemplate(restaurantsRankingLoader.LoadDataTemplate);
            restaurantsRankingLoader.parentValues = new object[] { restaurantsRankingTemplate, restaurantsRankingList, restaurantsContainer, layoutGrid, this };
            restaurantsRankingList.ItemTemplate = restaurantsRankingTemplate;
            restaurantsContainer.Children.Add(restaurantsRankingList);
            layoutGrid.Children.Add(restaurantsContainer);

            Content = layoutGrid;
        }

        private static CustomButton CreateTabButton(Style buttonStyle)
        {
            var button = new CustomButton { Style = buttonStyle };
            // Matches the 42 HeightRequest set by the button style.
            button.SetValue(CustomButton.BtnHeightProperty, 42);
            return button;
        }

        private static Label CreateHeaderLabel()
        {
            return new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 12),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                FontFamily = ThemeHelper.QuizFont,
                TextColor = Color.White
            };
        }

        /// <summary>
        /// Grid columns come from the styles' Grid.Column setters (description 0, star 1, value 2),
        /// so only the row is set here.
        /// </summary>
        private static void AddStatsRow(Grid statsGrid, int row, string descriptionKey, string valuePath, Style descriptionStyle, Style starStyle, Style valueStyle)
        {
            var description = new Label { Text = Translate(descriptionKey), Style = descriptionStyle };
            Grid.SetRow(description, row);
            statsGrid.Children.Add(description);

            var star = new CachedImage { Style = starStyle };
            Grid.SetRow(star, row);
            statsGrid.Children.Add(star);

            var value = new Label { Style = valueStyle };
            // Binds to the inherited binding context; the label stays empty until that context has
            // a property named valuePath.
            value.SetBinding(Label.TextProperty, valuePath);
            Grid.SetRow(value, row);
            statsGrid.Children.Add(value);
        }

        private static string Translate(string key)
        {
            // ProvideValue is called with a null service provider and its result is cast to
            // string.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }
    }
}
