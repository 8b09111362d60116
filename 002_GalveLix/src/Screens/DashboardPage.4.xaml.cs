using System;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using GalveLix.Helpers.Services;
using GalveLix.Model;
using GalveLix.Screens.Base;
using UXDivers.Artina.Shared;
using UXDivers.Artina.Shared.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseContentPage
    {
        #region Attributes ****************************************************
        private static readonly int daysPeriodOfLastNotifications = 90;
        #endregion

        #region Constructors **************************************************
        // Only used by Design Mode.
        public DashboardPage() : this(null, null, null) { }

        public DashboardPage(SplashPage splashPage, BaseModel model, BaseViewModel viewModel) : base(model, viewModel, splashPage)
        {
            InitializeComponent();
            NavigationPageDashboardPage.InitializeNavigationPage(this);
            //If from Biometric login, don't start a new HomePage
            if (splashPage != null) StartPage(splashPage);
            if (Device.RuntimePlatform == Device.iOS)
                On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            //set flow direction
            if (LanguageHelper.IsUserLanguageRTL())
            {
                //Sets content to RightToLeft
                this.FlowDirection = FlowDirection.RightToLeft;
                aboutApp.FlowDirection = FlowDirection.RightToLeft;
                help.FlowDirection = FlowDirection.RightToLeft;
                logout.FlowDirection = FlowDirection.RightToLeft;
            }

            // The constructor does not wait for this task, so content setup finishes after the
            // page is built. Running it on the UI scheduler lets InitContentInfoAsync touch
            // controls directly.
            Task.Factory.StartNew(async () => await InitContentInfoAsync(), new System.Threading.CancellationToken(), TaskCreationOptions.None, MvvmHelper.UIScheduler);
        }
        #endregion

        #region Utility methods ***********************************************
        private void SetLabelsDefaultPicker()
        {
            defaultLanguageLabel.Text = LanguageHelper.GetLanguageString(LanguageStringNames.DefaultSavePlaceholder);
            defaultBrandLabel.Text = LanguageHelper.GetLanguageString(LanguageStringNames.BrandDefaultSavePlaceholder);
            defaultCategoryLabel.Text = LanguageHelper.GetLanguageString(LanguageStringNames.CategoryDefaultSavePlaceholder);
            brandsPicker.Title = LanguageHelper.GetLanguageString(LanguageStringNames.BrandPickerText);
            defaultLanguagePicker.Title = LanguageHelper.GetLanguageString(LanguageStringNames.LanguageDefaultSavePlaceholder);
            defaultCategoryPicker.Title = LanguageHelper.GetLanguageString(LanguageStringNames.StandardListCategoryText);
        }


        private void CheckForDefaultBrandAndLanguage()
        {
            //If not yet set, a pop up error will be shown
            string message = LanguageHelper.GetLanguageString(LanguageStringNames.RegisterMissingDataTitle);
            string defaultLanguage = Preferences.DefaultLanguage;
            bool showError = defaultLanguage == Constants.NOTSET;
            if (showError)
            {
                defaultLanguagePicker.Background = defaultLanguageContainer.Background = Color.FromHex(Constants.ERRORRED); ;
                defaultLanguageLabel.TextColor = defaultLanguagePicker.TextColor = Color.White;
            }

            // The brand warning applies only to a signed-in user whose picker has brands but no
            // default saved.
            if (!string.IsNullOrEmpty(Preferences.UserId) && brandsPicker.ItemsSource != null && brandsPicker.ItemsSource.Count > 0 && Preferences.DefaultBrand == Constants.NOTSET)
            {
                //Specific scenario: user has no default but has brands
                showError = true;
                brandsPicker.Background = defaultBrandContainer.Background = Color.FromHex(Constants.ERRORRED); ;
                defaultBrandLabel.TextColor = defaultLanguageLabel.TextColor = brandsPicker.TextColor = Color.White;
            }

            if (showError)
            {
                PopUpService.ShowErrorMessage(message);
                if (!string.IsNullOrEmpty(Preferences.UserId))
                {
                    // Preferences are saved only when there is a user to save them for.
                    SavePreferencesUser();
                }
            }
        }

        private void RemoveInvalidDefaults()
        {
            //Scenario 2 - delete user preferences when old preferences keep being used (ex: reset database)
            if (brandsPicker.ItemsSource.Count > 0)
            {
                // An empty default brand is replaced by the NOTSET marker, so
                // CheckForDefaultBrandAndLanguage flags it later.
                if (string.IsNullOrEmpty(Preferences.DefaultBrand))
                {
                    //Scenario 2.a - brandsPicker has values but preferences are null (fix to avoid error when sending HomePage ctor id null argument exception)
                    brandsPicker.SetSavedOrPlaceholderItem(true, Constants.NOTSET, LanguageHelper.GetLanguageString(LanguageStringNames.BrandDefaultSavePlaceholder));
                    Preferences.DefaultBrand = Constants.NOTSET;
                }
                else if (!brandsPicker.ItemsSource.Contains(Preferences.DefaultBrand))
                {
                    //Scenario 2.b - brandsPicker has values and preferences doesn't match a value
                    brandsPicker.SetSavedOrPlaceholderItem(true, Constants.NOTSET, LanguageHelper.GetLanguageString(LanguageStringNames.BrandDefaultSavePlaceholder));
                    // A stored brand that is not among the picker items is also reset to NOTSET.
                    Preferences.DefaultBrand = Constants.NOTSET;
                }
            }
        }

        private void UpdateDashboardView()
        {
            string actionPerform = viewModel.ActionPerform;

            if (!string.IsNullOrEmpty(actionPerform))
            {
                // Tab enabling is left unchanged for NEW_CONTENT and USER_UPDATED. Every other
                // action enables the tabs only when there are categories.
                if (actionPerform != InformationMessages.NEW_CONTENT && actionPerform != InformationMessages.USER_UPDATED)
                {
                    tabQuiz.IsEnabled = categoryList.IsEnabled = tabNotification.IsEnabled = viewModel.CategoryList.Count > 0;
                }

                // The notification tab text is refreshed only for actions that bring new content
                // or notifications.
                if (actionPerform == InformationMessages.NEW_CONTENT || actionPerform == InformationMessages.NEW_NOTIFICATION)
                {
                    tabNotification.UpdateTabText();
                }
            }
        }

        protected async void InitializeQuizDeepLinkAsync(int brandIdQuiz)
        {
            // The event is tracked before the permission check, so refused attempts are recorded
            // as well.
            await AnalyticsHelper.TrackEvent(Constants.API_SERVICE_URL, AnalyticsHelper.QUERY_STRING + AnalyticsHelper.TRACK_URL + AnalyticsHelper.DEEP_LINKED_QUIZ + brandIdQuiz + "" + AnalyticsHelper.USER_QUERY + Preferences.UserId.Trim());

            // A quiz opens only if the user may take quizzes for that brand and the brand is the
            // current product. Otherwise the forbidden pop-up is shown.
            if (Model.UserBrandQuizzes.Contains(brandIdQuiz) && brandIdQuiz == this.Model.ProductId)
            {
                Quiz quiz = new Quiz { BrandId = Convert.ToInt32(brandIdQuiz) };
                await NavigationPageDashboardPage.Navigation.PushAsync(new QuizPage(Model, quiz, this, Preferences.DefaultBrand), true);
            }
            else
            {
                await PopUpService.ShowErrorMessageQuizForbidden();
            }
        }
        #endregion

        #region XF events
        /// <summary>
        /// RemoveInvalidDefaults runs after the check, so a brand it resets to NOTSET is flagged on
        /// the next message, not this one.
        /// </summary>
        private void OnDashboardPageMessageReceived(BaseViewModel model, string actionPerform, object args)
        {
            UpdateDashboardView();
            //Verify default brand and language
            CheckForDefaultBrandAndLanguage();

            if (brandsPicker.ItemsSource.Count > 0)
            {
                RemoveInvalidDefaults();
            }
        }
        #endregion

        #region MVVM methods **************************************************
        private async Task InitContentInfoAsync()
        {
            SetLabelsDefaultPicker();
            await viewModel.ExecuteInformationCommandAsync();

            tabHome.Title = LanguageHelper.GetLanguageString(LanguageStringNames.TabHomeLabel);
            tabQuiz.Title = LanguageHelper.GetLanguageString(LanguageStringNames.TabQuizLabel);
            tabNotification.Title = LanguageHelper.GetLanguageString(LanguageStringNames.TabNotificationsLabel);
            tabSettings.Title = LanguageHelper.GetLanguageString(LanguageStringNames.TabSettingsLabel);

            if (this.Model.Product.Count == 0) //No Brands
            {
                tabHome.IsEnabled = tabQuiz.IsEnabled = tabNotification.IsEnabled = false;
                defaultCategoryPicker.IsEnabled = false;
                defaultCategoryLabel.TextColor = Color.LightGray;
                triggerLogoutTimer = true;
            }
            else
            {
                // These tabs stay disabled until UpdateDashboardView enables them once category
                // data arrives.
                tabHome.IsEnabled = false; // Set after CategoryList CVS data was updated
                tabQuiz.IsEnabled = false;
                tabNotification.IsEnabled = false;
                triggerLogoutTimer = false;
            }

            via = new ViewInnerActivity(this.Model, this.viewModel, NavigationPageDashboardPage, " DashboardPage", this);

            App.InformationPage = this;

            // Receive push notifications messages
            MessagingCenter.Subscribe<BaseViewModel, string, object>(this, InformationMessages.INFORMATION_MMESSAGE, OnDashboardPageMessageReceived);
            thirdTabContentCtrl.SelectedIndex = -1; //Due to a bug on XF, When multiple controls are Checked into a ListView, if an item icon is Checked it can change the others. https://github.com/xamarin/Xamarin.Forms/issues/5431

            //show and hide the picker if there is more than one brand
            if (Model.Product.Count < 2)
            {
                // The brand picker is hidden when the user has zero or one brand.
                defaultBrandContainer.IsVisible = false;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                PageLayout.Padding = 0;
                // The integer division gives a top padding of 10.
                BackgroundHolder.Padding = new Thickness(0, (20 / 2), 0, 0);

                // This makes the navbar 68 high.
                navbarContainer.HeightRequest = (34 * 2);
                brandLogo.HeightRequest = 26;
                brandLogo.WidthRequest = 58;

                customNavbar.VerticalOptions = LayoutOptions.CenterAndExpand;
                customNavbar.HeightRequest = 36;

                // The padding is 10 on top and 17 at the bottom.
                BackgroundMenuHolder.Padding = new Thickness(0, (20 / 2), 0, (34 / 2));
                PageLayout.HeightRequest = ApplicationFrame.Height - BackgroundMenuHolder.HeightRequest;
            }
        }

        public override void OnAppearing()
        {
            AppTheme currentTheme = Application.Current.RequestedTheme == OSAppTheme.Dark ? AppTheme.Dark : AppTheme.Light;

            // In the light theme the navbar keeps its current colour. The dark theme always uses a
            // fixed colour.
            navbarContainer.BackgroundColor = currentTheme == AppTheme.Light ? Color.FromHex(navbarContainer.BackgroundColor.ToHex()) : Color.FromHex("#043b61");

            PopulateCategoryList();
            CreatePerformanceTask(tabControl, tabSettings);

            LanguageHelper.FormatLanguageLabel(logout);
            LanguageHelper.FormatLanguageLabel(help);

            // Ask device ID to be correctly sent
            base.OnAppearing();
        }

        public void PopulateCategoryList()
        {
            // The category control's own list is preferred when it is not empty, otherwise the
            // view model's list is used.
            var list = (categoryList.Model.CategoryList.Count > 0 ? categoryList.Model.CategoryList : viewModel.CategoryList);
            // Only the category list is narrowed to the current product. The quiz list below uses
            // the unfiltered source.
            list = list.Where(x => this.Model.ProductId == x.BrandId ).ToList();
            categoryList.PopulateStandardCVS(list, App.BrandThemeColor, LanguageHelper.GetLanguageString(LanguageStringNames.CategoryListTitle)).FixCategoryList();

            var listQuiz = (categoryList.Model.CategoryList.Count > 0 ? categoryList.Model.CategoryList : viewModel.CategoryList);
            categoryList.PopulateQuizCategoryCVS(listQuiz, App.BrandThemeColor, LanguageHelper.GetLanguageString(LanguageStringNames.QuizListTitle));
        }

        public void ReloadNotifications(int statsNotifications)
        {
            // Zero or a negative count replaces both lists with fresh copies from the view model.
            // A positive count instead merges the last notifications into the current received
            // list.
            if (statsNotifications < 1)
            {
                notificationList.ModelNotification.LastNotifications = viewModel.LastNotifications.ToList();
                notificationList.ModelNotification.ReceivedNotificationList = viewModel.NotificationList.ToList();
            }
            else
            {
                // The merge works on copies and assigns the received list back in one step once it
                // is complete.
                var listNot = notificationList.ModelNotification.LastNotifications.ToList();
                var listNotReceived = notificationList.ModelNotification.ReceivedNotificationList.ToList();

                foreach (var category in categoryList.ModelCategory.CategoryList)
                {
                    // Only notifications whose brand and category both match a known category are
                    // merged. Any others in the last-notifications list are left out of the
                    // received list.
                    var brandCategory = listNot.Where(x => x.BrandId == category.BrandId && x.CategoryId == category.Id).ToList();
                    //Adding not displayed notification from last 90 days
                    foreach (IndexNotification not in brandCategory)
                    {
                        // This assumes the received list holds each Id at most once.
                        // SingleOrDefault throws if two received notifications share an Id.
                        if (listNotReceived.Where(z => z.Id == not.Id).SingleOrDefault() == null)
                        {
                            listNotReceived.Add(not);
                        }
                    }
                }
                notificationList.ModelNotification.ReceivedNotificationList = listNotReceived;
            }
            // The count passed is the sum of both lists, e.g. 3 last and 7 received gives 10.
            notificationList.PopulateNotificationCVS(Preferences.UserId, (notificationList.ModelNotification.LastNotifications.Count + notificationList.ModelNotification.ReceivedNotificationList.Count), tabNotification.SelectedIndex);
        }
        #endregion
    }
}
