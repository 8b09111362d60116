/*
 * Shows one category as a page: the constructor builds the layout, wires the search and back
 * buttons, styles the title from theme settings and passes the category to the
 * categoryAndDocuments control. When the page opens as the default category, its first appearance
 * inserts a DashboardPage beneath it, so going back lands on the dashboard. Back presses pop the
 * page only while the navigation page's current page is a CategoryPage.
 */
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using GalveLix.Models;
using GalveLix.Screens.Base;
using Xamarin.Forms;

namespace GalveLix.Screens
{
	public partial class CategoryPage : BaseContentPage
    {
        private Category selectedItem;
        /// <summary>
        /// Set by the constructor and cleared on the first appearance, so the dashboard is inserted
        /// only once.
        /// </summary>
        private bool initDashboardFromDefaultCategory;

		/// <summary>
		/// This constructor does not call InitializeComponent, so the named controls are not
		/// created on this path.
		/// </summary>
		public CategoryPage()
		{
		}

        protected override void OnAppearing()
		{
			base.OnAppearing();

			if (initDashboardFromDefaultCategory)
			{
				SetStatusBarLightThemeStyleForIos(true);
				Navigation.InsertPageBefore(new DashboardPage(), this);
				initDashboardFromDefaultCategory = false;
			}
		}

		protected override bool OnBackButtonPressed()
		{
			var navPage = (NavigationPage)Application.Current.MainPage;
			var lastPage = navPage.CurrentPage;
			if (lastPage is CategoryPage)
			{
				Navigation.PopAsync(false);
			}
			// Returning true marks the hardware back press as handled even when nothing was
			// popped.
			return true;
		}

        public CategoryPage(Category selectedItem, bool isDefaultCategory = false)
        {
            initDashboardFromDefaultCategory = isDefaultCategory;
            this.selectedItem = selectedItem;
            // This must run first because it calls InitializeComponent, which creates labelTitle
            // and the other named controls used below.
            InitCommon();
            InitTitle();
            categoryAndDocuments.InitCategory(selectedItem, this);
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                customNavbar.Margin = iOSOnlyMargin;
            }
            InitBackground(BackgroundHolder);
        }

        private void InitCommon()
        {
            InitializeComponent();
            btnSearch.Clicked += async (s, e) =>
            {
                // The double-click guard is queued on the main thread and not awaited, so
                // navigation starts at once.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Helpers.Utils.PreventDoubleClick(s as View);
                });
                await Navigation.PushAsync(new SearchPage());
            };
            btnBack.Clicked += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Helpers.Utils.PreventDoubleClick(s as View);
                });
                OnBackButtonPressed();
            };
        }

        public void InitTitle()
        {
            labelTitle.Text = selectedItem.Name;
            labelTitle.TextColor = ThemeHelper.AppFontColor;
            labelTitle.FontSize = ThemeHelper.AppFontSize;
            labelTitle.FontAttributes = FontHelper.GetFontAttributes(ThemeHelper.AppFontBold, ThemeHelper.AppFontItalic);
            labelTitle.FontFamily = FontHelper.GetFont(ThemeHelper.AppFontFamily, ThemeHelper.AppFontBold, ThemeHelper.AppFontItalic);

            // Underline is applied through an effect rather than through the font attributes set
            // above.
            if (ThemeHelper.AppFontUnderline) labelTitle.Effects.Add(new UnderlineEffect());
        }

        public Category SelectedItem { get => selectedItem; }
	}
}
