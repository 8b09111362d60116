/*
 * Builds the dashboard page's whole view tree in code. It first fills the page's own resource
 * dictionary with tab styles, converters and a tab template, then lays out a three-row grid:
 * navbar in row 0, background holders in rows 1 and 2, and a bottom-strip tab control spanning
 * both. The settings tab stacks framed rows, each pairing a label with a transparent one-unit-wide
 * picker.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using GalveLix.Screens.Base;
using UXDivers.Artina.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Shapes;

namespace GalveLix.Screens
{
	public partial class DashboardPage : BaseContentPage
	{
		private Grid PageLayout;
		private StackLayout BackgroundHolder;
		private StackLayout BackgroundMenuHolder;
		private TabControl tabControl;
		private TabItem tabHome;
		private CategoryList categoryList;
		private TabItem tabQuiz;
		private TabItemWithBadge tabNotification;
		private NotificationList notificationList;
		private TabItem tabSettings;
		private StackLayout settingsTabContent;
		private Grid defaultBrandContainer;
		private Label defaultBrandLabel;
		private Picker brandsPicker;
		private Grid defaultLanguageContainer;
		private Label defaultLanguageLabel;
		private Picker defaultLanguagePicker;
		private Grid defaultCategoryContainer;
		private Label defaultCategoryLabel;
		private Picker defaultCategoryPicker;
		private ExtendedButton aboutApp;
		private ExtendedButton help;
		private ExtendedButton logout;
		private StackLayout navbarContainer;
		private Grid customNavbar;
		private CachedImage brandLogo;
		private ImageButton btnSearch;

		private static string Translate(string key)
		{
			// Resolves a localized caption by calling the translate markup extension directly with
			// no service provider.
			return (string)new TranslateExtension { Text = key }.ProvideValue(null);
		}

		private static Style FindApplicationStyle(string key)
		{
			// Reads only the application-level dictionary, not this page's Resources, so a key
			// missing there throws from the indexer.
			return (Style)Application.Current.Resources[key];
		}

		/// <summary>
		/// The tab control's style is added as a class style and reaches the control only through
		/// the matching "iOSTabControlStyle" StyleClass entry.
		/// </summary>
		private void InitializeComponent()
		{
			var showAnimateTransition = new OnPlatform<bool> { Android = false };
			Color tabItemDefaultStateTextColor = Color.White;
			double tabItemTextFontSize = 14d;
			double tabItemIconTextFontSize = 24d;

			var resources = new ResourceDictionary();
			Resources = resources;
			resources.Add("ShowAnimateTransition", showAnimateTransition);
			resources.Add("iOSTabStripBackgroundColor", Color.Red);
			resources.Add("iOSTabContentBackgroundColor", Color.White);
			resources.Add("iOSTabItemDefaultStateBackgroundColor", Color.FromHex("#212121"));
			resources.Add("iOSTabItemDefaultStateTextColor", tabItemDefaultStateTextColor);
			resources.Add("iOSTabItemActiveStateBackgroundColor", Color.FromHex("#212121"));
			resources.Add("iOSTabItemTextFontSize", tabItemTextFontSize);
			resources.Add("iOSTabItemIconWidthRequest", 24d);
			resources.Add("iOSTabItemIconHeightRequest", 24d);
			resources.Add("iOSTabItemIconTextFontSize", tabItemIconTextFontSize);
			resources.Add("iOSTabIndicatorHeightRequest", 4d);

			var tabItemStyle = new Style(typeof(Grid));
			tabItemStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
			tabItemStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0d) });
			resources.Add("iOSTabItemStyle", tabItemStyle);

			var tabItemTextDefaultStateStyle = new Style(typeof(Label)) { BaseResourceKey = "iOSTabItemTextBaseStyle" };
			tabItemTextDefaultStateStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = tabItemDefaultStateTextColor });
			tabItemTextDefaultStateStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = tabItemTextFontSize });
			resources.Add("iOSTabItemTextDefaultStateStyle", tabItemTextDefaultStateStyle);

			var tabItemTextActiveStateStyle = new Style(typeof(Label)) { BaseResourceKey = "iOSTabItemTextBaseStyle" };
			tabItemTextActiveStateStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ThemeHelper.AccentColor });
			tabItemTextActiveStateStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = tabItemTextFontSize });
			resources.Add("iOSTabItemTextActiveStateStyle", tabItemTextActiveStateStyle);

			var tabItemIconTextBaseStyle = new Style(typeof(Label)) { BaseResourceKey = "iOSTabItemTextBaseStyle" };
			tabItemIconTextBaseStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = tabItemIconTextFontSize });
			tabItemIconTextBaseStyle.Setters.Add(new Setter { Property = VisualElement.TranslationYProperty, Value = 0d });
			resources.Add("iOSTabItemIconTextBaseStyle", tabItemIconTextBaseStyle);

			var tabItemIconTextDefaultStateStyle = new Style(typeof(Label)) { BaseResourceKey = "iOSTabItemIconTextBaseStyle" };
			tabItemIconTextDefaultStateStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = tabItemDefaultStateTextColor });
			resources.Add("iOSTabItemIconTextDefaultStateStyle", tabItemIconTextDefaultStateStyle);

			var tabItemIconTextActiveStateStyle = new Style(typeof(Label)) { BaseResourceKey = "iOSTabItemIconTextBaseStyle" };
			tabItemIconTextActiveStateStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ThemeHelper.AccentColor });
			resources.Add("iOSTabItemIconTextActiveStateStyle", tabItemIconTextActiveStateStyle);

			var tabItemIconImageDefaultStateStyle = new Style(typeof(Image)) { BaseResourceKey = "iOSTabItemIconImageBaseStyle" };
			tabItemIconImageDefaultStateStyle.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
			resources.Add("iOSTabItemIconImageDefaultStateStyle", tabItemIconImageDefaultStateStyle);

			var tabItemIconImageActiveStateStyle = new Style(typeof(Image)) { BaseResourceKey = "iOSTabItemIconImageBaseStyle" };
			tabItemIconImageActiveStateStyle.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1d });
			resources.Add("iOSTabItemIconImageActiveStateStyle", tabItemIconImageActiveStateStyle);

			var settingsOptionsFrame = new Style(typeof(Frame));
			settingsOptionsFrame.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0d) });
			settingsOptionsFrame.Setters.Add(new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0d) });
			settingsOptionsFrame.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = ThemeHelper.PrimaryDarkColor });
			settingsOptionsFrame.Setters.Add(new Setter { Property = Frame.CornerRadiusProperty, Value = 8f });
			settingsOptionsFrame.Setters.Add(new Setter { Property = Frame.HasShadowProperty, Value = true });
			resources.Add("SettingsOptionsFrame", settingsOptionsFrame);

			var settingsButtonMargin = new OnPlatform<Thickness>
			{
				Android = new Thickness(14d, 0d, 0d, 0d),
				iOS = new Thickness(24d, 0d, 0d, 0d)
			};
			var settingsButtonStyle = new Style(typeof(ExtendedButton));
			settingsButtonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 60d });
			settingsButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = ThemeHelper.AppFontSize });
			settingsButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = ThemeHelper.AppFontColor });
			settingsButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
			settingsButtonStyle.Setters.Add(new Setter { Property = Button.BorderRadiusProperty, Value = 8 });
			settingsButtonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand });
			settingsButtonStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand });
			settingsButtonStyle.Setters.Add(new Setter { Property = ExtendedButton.HorizontalContentAlignmentProperty, Value = TextAlignment.Start });
			settingsButtonStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = (Thickness)settingsButtonMargin });
			resources.Add("SettingsButtonStyle", settingsButtonStyle);

			resources.Add("DashboardItemBadgeVisibleConverter", new GreaterThanZeroConverter());
			resources.Add("iOSInvertBoolConverter", new NegateBooleanConverter());

			var tabItemTextStateStyleConverter = new BooleanToObjectConverter<Style>
			{
				FalseValue = tabItemTextDefaultStateStyle,
				TrueValue = tabItemTextActiveStateStyle
			};
			resources.Add("iOSTabItemTextStateStyleConverter", tabItemTextStateStyleConverter);

			var tabItemTextStateNoIconStyleConverter = new BooleanToObjectConverter<Style>
			{
				FalseValue = tabItemIconTextDefaultStateStyle,
				TrueValue = tabItemIconTextActiveStateStyle
			};
			resources.Add("iOSTabItemTextStateNoIconStyleConverter", tabItemTextStateNoIconStyleConverter);

			var tabItemTemplate = new DataTemplate(LoadDataTemplate);
			resources.Add("iOSTabItemTemplate", tabItemTemplate);

			var tabControlStyle = new Style(typeof(TabControl)) { Class = "iOSTabControlStyle" };
			var multipleDescriptionTrigger = new Trigger(typeof(TabControl))
			{
				Property = TabControl.SingleDescriptionTabsProperty,
				Value = false
			};
			multipleDescriptionTrigger.Setters.Add(new Setter { Property = TabControl.TabStripHeightRequestProperty, Value = 48d });
			tabControlStyle.Triggers.Add(multipleDescriptionTrigger);
			var singleDescriptionTrigger = new Trigger(typeof(TabControl))
			{
				Property = TabControl.SingleDescriptionTabsProperty,
				Value = true
			};
			singleDescriptionTrigger.Setters.Add(new Setter { Property = TabControl.TabStripHeightRequestProperty, Value = 48d });
			tabControlStyle.Triggers.Add(singleDescriptionTrigger);
			tabControlStyle.Setters.Add(new Setter { Property = TabControl.TabStripBackgroundColorProperty, Value = ThemeHelper.BackgroundMenuColor });
			tabControlStyle.Setters.Add(new Setter { Property = TabControl.TabStripItemBackgroundColorProperty, Value = ThemeHelper.BackgroundMenuColor });
			tabControlStyle.Setters.Add(new Setter { Property = TabControl.TabContentBackgroundColorProperty, Value = Color.Transparent });
			tabControlStyle.Setters.Add(new Setter { Property = TabControl.TabTemplateProperty, Value = tabItemTemplate });
			tabControlStyle.Setters.Add(new Setter { Property = TabControl.TabContentHeightRequestProperty, Value = 320 });
			tabControlStyle.Setters.Add(new Setter { Property = TabControl.AnimateTransitionProperty, Value = (bool)showAnimateTransition });
			resources.Add(tabControlStyle);

			NavigationPage.SetHasNavigationBar(this, false);

			PageLayout = new Grid { RowSpacing = 0d };
			PageLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			PageLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			PageLayout.RowDefinitions.Add(new RowDefinition { Height = new GridLength(48d) });

			BackgroundHolder = new StackLayout();
			Grid.SetRow(BackgroundHolder, 1);
			PageLayout.Children.Add(BackgroundHolder);

			BackgroundMenuHolder = new StackLayout();
			Grid.SetRow(BackgroundMenuHolder, 2);
			PageLayout.Children.Add(BackgroundMenuHolder);

			tabControl = new TabControl
			{
				TabStripPlacement = TabStripPlacement.Bottom,
				Padding = new Thickness(0d),
				StyleClass = new List<string> { "iOSTabControlStyle" },
				BackgroundColor = Color.Transparent
			};
			Grid.SetRow(tabControl, 1);
			Grid.SetRowSpan(tabControl, 2);

			categoryList = new CategoryList(ListViewCachingStrategy.RetainElement) { WidthRequest = 320d };
			tabHome = new TabItem
			{
				Text = Translate("TabHome"),
				Icon = "ic_home_white",
				IconSelected = "ic_home_white",
				Content = categoryList
			};
			tabControl.Tabs.Add(tabHome);

			tabQuiz = new TabItem
			{
				Text = Translate("TabQuiz"),
				Icon = "ic_assignment_white",
				IconSelected = "ic_assignment_white",
				Content = new BoxView()
			};
			tabControl.Tabs.Add(tabQuiz);

			notificationList = new NotificationList { WidthRequest = 320d };
			tabNotification = new TabItemWithBadge
			{
				Text = Translate("TabNotifications"),
				Icon = "ic_notifications_white",
				IconSelected = "ic_notifications_white",
				Content = notificationList
			};
			tabControl.Tabs.Add(tabNotification);

			settingsTabContent = new StackLayout
			{
				Spacing = 24d,
				Padding = new Thickness(24d, 24d, 24d, 0d),
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			defaultBrandContainer = new Grid
			{
				WidthRequest = 250d,
				Padding = new Thickness(24d, 0d, 24d, 0d),
				HeightRequest = 60d,
				HorizontalOptions = LayoutOptions.Fill
			};
			Grid.SetRow(defaultBrandContainer, 0);
			defaultBrandLabel = new Label
			{
				FontSize = ThemeHelper.AppFontSize,
				TextColor = ThemeHelper.AppFontColor,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.Center
			};
			defaultBrandContainer.Children.Add(defaultBrandLabel);
			brandsPicker = new Picker
			{
				WidthRequest = 1d,
				IsVisible = true,
				HorizontalOptions = LayoutOptions.End,
				BackgroundColor = Color.Transparent,
				TextColor = Color.Transparent
			};
			Grid.SetRow(brandsPicker, 0);
			defaultBrandContainer.Children.Add(brandsPicker);
			settingsTabContent.Children.Add(new Frame { Style = settingsOptionsFrame, Content = defaultBrandContainer });

			defaultLanguageContainer = new Grid
			{
				WidthRequest = 250d,
				Padding = new Thickness(24d, 0d, 24d, 0d),
				HeightRequest = 60d,
				HorizontalOptions = LayoutOptions.Fill
			};
			defaultLanguageLabel = new Label
			{
				FontSize = ThemeHelper.AppFontSize,
				TextColor = ThemeHelper.AccentColor,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(defaultLanguageLabel, 0);
			defaultLanguageContainer.Children.Add(defaultLanguageLabel);
			defaultLanguagePicker = new Picker
			{
				WidthRequest = 1d,
				IsVisible = true,
				HorizontalOptions = LayoutOptions.End,
				BackgroundColor = Color.Transparent,
				TextColor = Color.Transparent
			};
			Grid.SetRow(defaultLanguagePicker, 0);
			defaultLanguageContainer.Children.Add(defaultLanguagePicker);
			settingsTabContent.Children.Add(new Frame { Style = settingsOptionsFrame, Content = defaultLanguageContainer });

			defaultCategoryContainer = new Grid
			{
				WidthRequest = 250d,
				Padding = new Thickness(24d, 0d, 24d, 0d),
				HeightRequest = 60d,
				HorizontalOptions = LayoutOptions.Fill
			};
			defaultCategoryLabel = new Label
			{
				FontSize = ThemeHelper.AppFontSize,
				TextColor = ThemeHelper.AccentColor,
				LineBreakMode = LineBreakMode.TailTruncation,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(defaultCategoryLabel, 0);
			defaultCategoryContainer.Children.Add(defaultCategoryLabel);
			defaultCategoryPicker = new Picker
			{
				WidthRequest = 1d,
				IsVisible = true,
				HorizontalOptions = LayoutOptions.End,
				BackgroundColor = Color.Transparent,
				TextColor = Color.Transparent
			};
			Grid.SetRow(defaultCategoryPicker, 0);
			defaultCategoryContainer.Children.Add(defaultCategoryPicker);
			settingsTabContent.Children.Add(new Frame { Style = settingsOptionsFrame, Content = defaultCategoryContainer });

			aboutApp = new ExtendedButton { Text = Translate("AboutApp"), Style = settingsButtonStyle };
			settingsTabContent.Children.Add(new Frame { Style = settingsOptionsFrame, Content = aboutApp });

			help = new ExtendedButton { Text = Translate("Help"), Style = settingsButtonStyle };
			settingsTabContent.Children.Add(new Frame { Style = settingsOptionsFrame, Content = help });

			logout = new ExtendedButton { Text = Translate("Logout"), Style = settingsButtonStyle };
			settingsTabContent.Children.Add(new Frame { Style = settingsOptionsFrame, Content = logout });

			tabSettings = new TabItem
			{
				Text = Translate("TabSettings"),
				Icon = "ic_settings_white",
				IconSelected = "ic_settings_white",
				Content = new ScrollView { Content = settingsTabContent }
			};
			tabControl.Tabs.Add(tabSettings);
			PageLayout.Children.Add(tabControl);

			var navbarFrame = new Frame
			{
				HasShadow = true,
				Padding = new Thickness(0d),
				Margin = new Thickness(0d),
				CornerRadius = 0f
			};
			Grid.SetRow(navbarFrame, 0);

			navbarContainer = new StackLayout
			{
				Style = FindApplicationStyle("CustomNavBarStyle"),
				VerticalOptions = LayoutOptions.EndAndExpand,
				BackgroundColor = ThemeHelper.PrimaryDarkColor
			};
			Grid.SetRow(navbarContainer, 0);

			customNavbar = new Grid
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.EndAndExpand,
				BackgroundColor = ThemeHelper.PrimaryColor
			};
			customNavbar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			customNavbar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48d) });

			var brandLogoFrame = new Frame
			{
				VerticalOptions = LayoutOptions.EndAndExpand,
				HeightRequest = 56d,
				Padding = new Thickness(0d),
				CornerRadius = 0f,
				HasShadow = false,
				BackgroundColor = Color.Transparent
			};
			Grid.SetColumn(brandLogoFrame, 0);

			brandLogo = new CachedImage
			{
				HeightRequest = 56d,
				Aspect = Aspect.AspectFill,
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Style = FindApplicationStyle("NavBarImageStyle"),
				BackgroundColor = Color.Transparent,
				Source = ThemeHelper.BrandLogo
			};
			brandLogoFrame.Content = brandLogo;
			customNavbar.Children.Add(brandLogoFrame);

			btnSearch = new ImageButton
			{
				WidthRequest = 48d,
				HeightRequest = 48d,
				Padding = new Thickness(12d),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Source = "ic_search_white",
				BorderColor = Color.Transparent,
				BackgroundColor = Color.Transparent
			};
			Grid.SetColumn(btnSearch, 1);
			customNavbar.Children.Add(btnSearch);

			navbarContainer.Children.Add(customNavbar);
			navbarFrame.Content = navbarContainer;
			PageLayout.Children.Add(navbarFrame);

			Content = PageLayout;
		}
	}
}
