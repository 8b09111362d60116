/*
 * Runs the main dashboard screen: a tab control with categories, notifications and a quiz entry,
 * plus a menu with brand and language pickers, search, about, help and logout. The constructor
 * builds the UI through InitCommon, starts both list loads and wires pull-to-refresh. Each time
 * the page appears it subscribes to MessagingCenter messages for push notifications, and it
 * unsubscribes when it disappears. Picking a different brand or language stores it in Settings,
 * sends it to the API on a background task and replaces this page with a freshly built
 * DashboardPage. Logging out clears stored settings and replaces the page with LoginPage.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using GalveLix.Models;
using GalveLix.Models.Communication.Requests;
using GalveLix.Models.Communication.Responses;
using GalveLix.Resx;
using GalveLix.Screens.Quizwanie;
using UXDivers.Artina.Shared;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Plugin.FirebasePushNotification;
using GalveLix.Helpers.Controls.Notification;
using GalveLix.Screens.Base;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;
using View = Xamarin.Forms.View;

namespace GalveLix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardPage : BaseContentPage
    {
        /// <summary>
        /// Picker position of the chosen brand, updated by the selection handler and written back
        /// when the picker loses focus; FindIndex can leave it at -1, which means no selection.
        /// </summary>
        private int currentBrandIndex = 0;
        private int defaultCategoryIndex = 0;
        /// <summary>
        /// Picker position of the chosen language, kept the same way as currentBrandIndex.
        /// </summary>
        private int currentLanguageIndex = 0;

        int tabItemHeight = 48;

        private static readonly int daysPeriodOfLastNotifications = 90;

        public DashboardPage()
        {
            // InitCommon must come first because it calls InitializeComponent, which creates the
            // named controls that the following lines use.
            InitCommon();
            RefreshCategoriesFromApi();
            RefreshNotificationsFromApi();

            // Pull-to-refresh on either list reloads that list from the API.
            categoryList.Refreshing += (sender, e) =>
            {
                RefreshCategoriesFromApi();
            };

            notificationList.Refreshing += (sender, e) =>
            {
                RefreshNotificationsFromApi();
            };

            // The list calls DeleteNotification when the user deletes a message from it.
            notificationList.SetOnDeleteMessegeCallback(DeleteNotification);

            InitBackground(BackgroundHolder);

            InitMenuBackground();

            SetStatusBarColorForAndroid();

#pragma warning disable CS0612 // Type or member is obsolete
            // FixedOnMeasureBehavior is set through the CachedImage type, so the setting applies
            // to every CachedImage in the app, not only to this page.
            CachedImage.FixedOnMeasureBehavior = false;
#pragma warning restore CS0612 // Type or member is obsolete
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisappearing means only a visible dashboard
        /// reacts to notification messages.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            SetStatusBarLightThemeStyleForIos(true);
            SubscribeToNotification();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            UnsubscribeFromNotification();
        }

        private void InitCommon()
        {
            InitializeComponent();
            // Both pickers get their starting SelectedIndex before their SelectedIndexChanged
            // handlers are attached, so the initial selection does not trigger a brand or language
            // switch.
            InitBrandPicker();
            InitLanguage();

            btnSearch.Clicked += OnSearchClicked;
            aboutApp.Clicked += OnAboutClicked;
            help.Clicked += OnHelpClicked;
            logout.Clicked += OnLogoutClicked;

            // Tapping a menu row focuses the matching picker, which opens its chooser.
            defaultCategoryContainer.GestureRecognizers.Add(OnDefaultCategoryClicked());
            defaultBrandContainer.GestureRecognizers.Add(OnChangeBrandClicked());
            defaultLanguageContainer.GestureRecognizers.Add(OnChangeLanguageClicked());

            if (Device.RuntimePlatform == Device.iOS)
            {
                customNavbar.Margin = iOSOnlyMargin;
            }

            btnSearch.BackgroundColor = Color.Transparent;

            tabControl.TabSelected += OnTabSelected;
        }

        private void OnTabSelected(object sender, object e)
        {
            if (e == tabNotification)
            {
                // BeginRefresh raises the list's Refreshing event, whose handler reloads
                // notifications from the API.
                notificationList.BeginRefresh();
            }
            else if (e == tabQuiz)
            {
                // The quiz tab never stays selected: the index goes back to 0 and the quiz opens
                // as a pushed page, so returning shows the first tab.
                tabControl.SelectedIndex = 0;

                // On tablets the quiz is not opened; an alert is shown and the method returns.
                if (Device.Idiom == TargetIdiom.Tablet)
                {
                    DisplayAlert(AppResources.Information, AppResources.TabletQuizUnavailable, AppResources.Close);
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    Utils.PreventDoubleClick(sender as View);
                    Navigation.PushAsync(new QuizIntroPage());
                });
            }
        }

        #region Notifications
        private void SubscribeToNotification()
        {
            //to prevent possible duplicities for subscribers
            UnsubscribeFromNotification();

            // The current Firebase token is sent again every time the page appears.
            NotificationHelper.SendCurrentFirebaseToken();
            // Each handler first checks that the top page of the main NavigationPage is a
            // DashboardPage, so messages are ignored while a pushed page such as SearchPage or
            // QuizIntroPage is on top.
            MessagingCenter.Subscribe<App, int>(this, "OpenNotification", (sender, arg) => { if (!((Application.Current.MainPage as NavigationPage).CurrentPage is DashboardPage)) { return; } OpenNotification(arg); });
            MessagingCenter.Subscribe<App>(this, "NewNotificationArrived", (sender) => { if (!((Application.Current.MainPage as NavigationPage).CurrentPage is DashboardPage)) { return; } NewNotificationArrived(); });
            MessagingCenter.Subscribe<NotificationPopup>(this, "NotificationRead", (sender) => { if (!((Application.Current.MainPage as NavigationPage).CurrentPage is DashboardPage)) { return; } NotificationRead(); });
            MessagingCenter.Subscribe<App, QuizChallengeData>(this, "OpenQuizChallengeNotification", (sender, arg) => { if (!((Application.Current.MainPage as NavigationPage).CurrentPage is DashboardPage)) { return; }
                Device.BeginInvokeOnMainThread(() => {
                    Navigation.PushAsync(new QuizIntroPage(arg));
                });
            });
        }

        private void UnsubscribeFromNotification()
        {
            MessagingCenter.Unsubscribe<App, int>(this, "OpenNotification");
            MessagingCenter.Unsubscribe<App>(this, "NewNotificationArrived");
            MessagingCenter.Unsubscribe<NotificationPopup>(this, "NotificationRead");
            MessagingCenter.Unsubscribe<App, QuizChallengeData>(this, "OpenQuizChallengeNotification");
        }

        /// <summary>
        /// When the notification tab is open, the list is reloaded from the API. Otherwise the
        /// badge count goes down by one and stops at zero, so a badge of 1 becomes 0 and a badge of
        /// 0 stays 0.
        /// </summary>
        private void NotificationRead()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (tabControl.SelectedItem == tabNotification)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        RefreshNotificationsFromApi();
                    });
                }
                else
                {
                    if (tabNotification.BadgeCount > 0)
                    {
                        tabNotification.BadgeCount--;
                    }
                }

            });
        }

        /// <summary>
        /// Same split as NotificationRead: reload when the tab is open, otherwise increase the
        /// badge count by one on the main thread.
        /// </summary>
        private void NewNotificationArrived()
        {
            if (tabControl.SelectedItem == tabNotification)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    RefreshNotificationsFromApi();
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    tabNotification.BadgeCount++;
                });
            }
        }

        private void OpenNotification(int id)
        {
            // The popup is shown only if the call succeeds and returns a Notification. Any other
            // result goes to Utils.RequestUnsuccesful.
            ApiHelper.GetNotification(id, (isSuccess, response) =>
            {
                if (isSuccess && response != null && response is Notification)
                {
                    try
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The popup is created on the main thread because it is UI. It gets
                            // this page as its owner.
                            var notification = new NotificationPopup(this, (Notification)response);
                            notification.Show();
                        });

                    }
                    catch (Exception)
                    {
                        Utils.DisplaySomethingWentWrongDialog(this);
                    }
                }
                else
                {
                    // Both the positive and the neutral callback retry with the same id. The
                    // negative callback shows the generic error.
                    Utils.RequestUnsuccesful(response, true, this,
                    positiveCallback: () =>  { OpenNotification(id); },
                    negativeCallback: () => { Utils.DisplaySomethingWentWrongDialog(this); },
                    neutralCallback: () => { OpenNotification(id); });
                }
            });
        }
        #endregion

        /// <summary>
        /// Rebuilds the dashboard: a new DashboardPage is inserted directly below this one, then
        /// everything above the root is popped without animation. The new page reads the updated
        /// Settings in its constructor.
        /// </summary>
        private void RefreshWithNewBrand()
        {
            // Unsubscribing first stops this page from handling messages while it waits to be
            // removed.
            UnsubscribeFromNotification();

            Navigation.InsertPageBefore(new DashboardPage(), this);
            Navigation.PopToRootAsync(false);
        }

        protected override async void InvalidCredidentials()
        {
            UnsubscribeFromNotification();

            // LoginPage is pushed before this page is removed, so Back from the login screen
            // cannot return to the dashboard.
            await Navigation.PushAsync(new LoginPage());
            Navigation.RemovePage(this);
        }

        /// <summary>
        /// The three tap recognizers differ only in which picker they focus. Focus is called on the
        /// main thread.
        /// </summary>
        private TapGestureRecognizer OnChangeBrandClicked()
        {
            var tapGestureRecognizer = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
            };

            tapGestureRecognizer.Tapped += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    brandsPicker.Focus();
                });
            };

            return tapGestureRecognizer;
        }

        private TapGestureRecognizer OnChangeLanguageClicked()
        {
            var tapGestureRecognizer = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
            };

            tapGestureRecognizer.Tapped += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    defaultLanguagePicker.Focus();
                });
            };

            return tapGestureRecognizer;
        }

        private TapGestureRecognizer OnDefaultCategoryClicked()
        {
            var tapGestureRecognizer = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1,
            };

            tapGestureRecognizer.Tapped += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    defaultCategoryPicker.Focus();
                });
            };

            return tapGestureRecognizer;
        }

        private void OnSearchClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Utils.PreventDoubleClick(sender as View);
                Navigation.PushAsync(new SearchPage());
            });

        }

        private void OnAboutClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Utils.PreventDoubleClick(sender as View);
                // The about URL is built by filling the ApiHelper.API_GET_ABOUT format string with
                // the values from GetAboutRequest.ToArray().
                Navigation.PushAsync(new WebFullscreenMediaPage(string.Format(ApiHelper.API_GET_ABOUT, new GetAboutRequest().ToArray()), AppResources.AboutApp));
            });
        }

        private void OnHelpClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Utils.PreventDoubleClick(sender as View);
                // The help URL takes the two-letter code of the current culture, for example "en"
                // for en-US.
                Navigation.PushAsync(new WebFullscreenMediaPage(string.Format(ApiHelper.API_GET_HELP, CultureInfo.CurrentCulture.TwoLetterISOLanguageName), AppResources.Help));
            });
        }

        private void OnLogoutClicked(object sender, EventArgs e)
        {
            // SSO users are first signed out through a web page and then go through the same
            // StandardLogout.
            if (Settings.IsSSOUser)
            {
                SSOLogout(sender);
            }
            else
            {
                StandardLogout(sender);
            }
        }

        private void SSOLogout(object sender)
        {
            ActivityIndicatorPopup.Instance.Show();
            // Sign-out is requested with a null token. Only a SignOutResponse leads anywhere: its
            // RedirectUrl opens in SSOLogOutPage, whose callback pops that page and then runs
            // StandardLogout. Any other response only dismisses the activity indicator.
            ApiHelper.SignOut(null, (isSuccess, response) =>
            {
                ActivityIndicatorPopup.Instance.Dismiss();
                var signOutResponse = response as SignOutResponse;

                if (signOutResponse != null)
                {
                    Navigation.PushAsync(new SSOLogOutPage(signOutResponse.RedirectUrl, "Azure Logout", () =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PopAsync(false);
                            StandardLogout(sender);
                        });
                    }));
                }
            });
        }

        private void StandardLogout(object sender)
        {
            ActivityIndicatorPopup.Instance.Show();
            // The server sign-out is sent with the push token without waiting, and its result is
            // ignored. Local logout continues at once.
            ApiHelper.SignOut(CrossFirebasePushNotification.Current.Token, (isSuccess, response) => { });

            Device.BeginInvokeOnMainThread(async () => 
            {
                UnsubscribeFromNotification();

                Utils.PreventDoubleClickRun(sender as View);
                // The chosen brand is reset to an empty BusinessUnitCountry before the Android
                // status bar colour is set again and the stored credentials and custom settings
                // are cleared.
                ThemeHelper.SetChosenBrand(new BusinessUnitCountry());
                SetStatusBarColorForAndroid();
                Settings.DeleteCredentials();
                Settings.ClearCustomSettings();
                // LoginPage is inserted below this page and this page is popped, so login replaces
                // the dashboard with no Back entry to it.
                Navigation.InsertPageBefore(new LoginPage(), this);
                await Navigation.PopAsync(false);
                ActivityIndicatorPopup.Instance.Dismiss();
            });
        }

        #region Brand setting

        /// <summary>
        /// Gets saved Brands from shared prefs and loads them into Picker
        /// </summary>
        private void InitBrandPicker()
        {
            // The title stays "None" when there are no saved brands; in that case the picker gets
            // no items.
            brandsPicker.Title = AppResources.None;
            List<BusinessUnitCountry> savedBrands = Settings.SavedBusinessInformations.BusinessUnitsCountries;
            BusinessUnitCountry currentBrand = Settings.ChosenBusinessUnitCountry;

            if (currentBrand != null)
            {
                SetBrandLabelText(currentBrand);
            }

            if (savedBrands.Count >= 1)
            {
                brandsPicker.Title = AppResources.ChooseBrand;

                if (currentBrand != null)
                {
                    // A brand matches only when both BusinessUnitId and CountryId are equal. If
                    // there is no match, FindIndex returns -1 and the picker shows no selection.
                    currentBrandIndex = savedBrands.FindIndex(brand =>

                        brand.BusinessUnitId == currentBrand.BusinessUnitId && brand.CountryId == currentBrand.CountryId
                    );
                }

                brandsPicker.ItemsSource = savedBrands;
                brandsPicker.SelectedIndex = currentBrandIndex;
            }

            // On iOS the selection is applied only when the picker is dismissed, not while the
            // user scrolls through it.
            brandsPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);

            brandsPicker.SelectedIndexChanged += OnBrandPickerSelectedIndexChanged;
            brandsPicker.Unfocused += OnBrandPickerUnfocused;
        }

        private void OnBrandPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            currentBrandIndex = brandsPicker.SelectedIndex;
            BusinessUnitCountry choosenBrand = (BusinessUnitCountry)brandsPicker.SelectedItem;

            // The switch runs only if no brand was stored yet or the country or business unit
            // differs. Picking the brand that is already active does nothing.
            if (Settings.ChosenBusinessUnitCountry == null || Settings.ChosenBusinessUnitCountry.CountryId != choosenBrand.CountryId ||
                Settings.ChosenBusinessUnitCountry.BusinessUnitId != choosenBrand.BusinessUnitId)
            {
                ThemeHelper.SetChosenBrand(choosenBrand);

                // The server update runs in the background, and Settings is changed at once
                // whatever the server answers.
                Task.Run(() =>
                {
                    SetDefaultBrand(choosenBrand);
                });

                Settings.ChosenBusinessUnitCountry = choosenBrand;

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The page is rebuilt so that every view is created again with the new brand.
                    RefreshWithNewBrand();
                });
            }
        }

        /// <summary>
        /// Tries at most three times, retrying only when the call fails. If attempts 1, 2 and 3 all
        /// fail, attempt 4 fails the check and no more calls are made. A success stops the retries
        /// at once.
        /// </summary>
        private void SetDefaultBrand(BusinessUnitCountry brand, int attempt = 1)
        {
            if (attempt <= 3)
            {
                ApiHelper.SetDefaultBrand(brand, (isSuccess, response) =>
                {
                    if (isSuccess == false)
                    {
                        SetDefaultBrand(brand, attempt + 1);
                    }
                });
            }
        }

        private void OnBrandPickerUnfocused(object sender, EventArgs e)
        {
            // Backup plan just in case the SelectedIndexChanged didnt get triggered on iOS.
            brandsPicker.SelectedIndexChanged -= OnBrandPickerSelectedIndexChanged;
            // The handler is detached while the index is written back so this reset cannot start a
            // brand switch. If the change handler never ran, the picker returns to the previously
            // recorded brand.
            brandsPicker.SelectedIndex = currentBrandIndex;
            brandsPicker.SelectedIndexChanged += OnBrandPickerSelectedIndexChanged;
        }

        #endregion

        #region Language setting

        private void InitLanguage()
        {
            // Reset to 0 so the index is defined even if no language is found below.
            currentLanguageIndex = 0;

            defaultLanguagePicker.Title = AppResources.Language;

            BusinessUnitCountry currentBrand = Settings.ChosenBusinessUnitCountry;
            Language userLanguage = Settings.SavedBusinessInformations?.Language;

            if (currentBrand != null)
            {
                // The query keeps the languages of the chosen brand's country and removes
                // duplicates using CountryLanguageComparer. It then puts default languages first:
                // OrderBy is stable, so -1 keys come first and the rest keep their order. The
                // query is lazy and runs again each time it is enumerated below.
                IOrderedEnumerable<CountryLanguage> savedLanguages = Settings.SavedBusinessInformations.CountriesLanguages
                    .Where(language => language.CountryId == currentBrand.CountryId)
                    .Distinct(new CountryLanguageComparer())
                    .OrderBy(language => language.IsDefault ? -1 : 1);

                CountryLanguage currentLanguage = null;

                // Order of preference: the language chosen earlier, then the user's saved
                // language, then the first entry, which is a default language if the country has
                // one.
                if (Settings.ChosenLanguage != null)
                {
                    currentLanguage = savedLanguages.FirstOrDefault(language => language.LanguageId == Settings.ChosenLanguage.Id);
                }
                else if (userLanguage != null)
                {
                    currentLanguage = savedLanguages.FirstOrDefault(language => language.LanguageId == userLanguage.Id);
                }

                // Example: if the stored language is not offered for this country, currentLanguage
                // is null here and falls back to the first, default-ordered entry.
                if (currentLanguage == null && savedLanguages.Any())
                {
                    currentLanguage = savedLanguages.FirstOrDefault();
                }

                if (currentLanguage != null)
                {
                    // The position is found by country and language id in the same ordering that
                    // becomes the picker's items.
                    currentLanguageIndex = savedLanguages.ToList().FindIndex(language => language.CountryId == currentLanguage.CountryId && language.LanguageId == currentLanguage.LanguageId);
                    defaultLanguagePicker.ItemsSource = savedLanguages.ToList();
                    defaultLanguagePicker.SelectedIndex = currentLanguageIndex;
                    // The resolved language is saved even when it came from the fallback, so later
                    // comparisons use it.
                    Settings.ChosenLanguage = new Language(currentLanguage);

                    SetLanguageLabelText(currentLanguage);
                }
            }

            defaultLanguagePicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            defaultLanguagePicker.SelectedIndexChanged += OnLanguagePickerSelectedIndexChanged;
            defaultLanguagePicker.Unfocused += OnLanguagePickerUnfocused;
        }

        private void OnLanguagePickerSelectedIndexChanged(object sender, EventArgs e)
        {
            currentLanguageIndex = defaultLanguagePicker.SelectedIndex;
            CountryLanguage choosenLanguage = defaultLanguagePicker.SelectedItem as CountryLanguage;

            // A switch happens only when the picked language id differs from the stored one.
            if (choosenLanguage != null && Settings.ChosenLanguage.Id != choosenLanguage.LanguageId)
            {
                // The language is sent to the server in the background, and Settings is updated at
                // once without waiting for the result.
                Task.Run(() =>
                {
                    SetLanguage(choosenLanguage.LanguageId);
                });

                Settings.ChosenLanguage = new Language(choosenLanguage);

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The same rebuild as a brand change, so the new page reads the new language.
                    RefreshWithNewBrand();
                });
            }
        }

        private void OnLanguagePickerUnfocused(object sender, EventArgs e)
        {
            // Backup plan just in case the SelectedIndexChanged didnt get triggered on iOS.
            defaultLanguagePicker.SelectedIndexChanged -= OnLanguagePickerSelectedIndexChanged;
            // As with the brand picker, the handler is detached so writing back the recorded index
            // cannot start a language switch.
            defaultLanguagePicker.SelectedIndex = currentLanguageIndex;
            defaultLanguagePicker.SelectedIndexChanged += OnLanguagePickerSelectedIndexChanged;
        }

        #endregion
    }
}
