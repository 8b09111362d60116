/*
 * Loads categories and notifications from the API into the dashboard's lists and pickers, keeps a
 * default category per brand in Settings, and builds the header labels and the menu background.
 * Category data takes one path: RefreshCategoriesFromApi stores the documents, then posts picker
 * and list updates to the main thread, using categoryList.IsRefreshing to pick between first setup
 * and a data swap. Picker changes go through OnCategoryPickerSelectedIndexChanged, which upserts
 * an entry keyed by the chosen brand's BusinessUnitId and CountryId. The field
 * defaultCategoryIndex holds the last committed picker index, and the unfocus handler restores it.
 * Failed requests go through Utils.RequestUnsuccesful once, then fall back to a generic error
 * dialog.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using GalveLix.Screens.Base;
using System;
using System.Collections.Generic;
using GalveLix.Helpers;
using UXDivers.Artina.Shared;
using Rg.Plugins.Popup.Services;
using GalveLix.Resx;
using GalveLix.Helpers.Controls;
using GalveLix.Models;
using GalveLix.Models.Communication.Responses;
using GalveLix.Screens.Common;

namespace GalveLix.Screens
{
    public partial class DashboardPage : BaseContentPage
    {
        /// <summary>
        /// Sends the language choice and ignores the response when it succeeds. On failure it calls
        /// itself with a higher attempt number, so there are at most three requests: attempts 1, 2
        /// and 3 run, and attempt 4 returns at once.
        /// </summary>
        private void SetLanguage(int languageId, int attempt = 1)
        {
            if (attempt > 3) return;
            ApiHelper.SetLanguage(languageId, (isSuccess, response) =>
            {
                if (!isSuccess)
                {
                    // The prefix increment passes the new value, so a failure on attempt 1 calls
                    // again with 2.
                    SetLanguage(languageId, ++attempt);
                }
            });
        }

        /// <summary>
        /// Attaches both handlers and then fills the data. RefreshCategoriesFromApi calls it only
        /// when the list is not refreshing; the refresh path calls SetCategoryPickerDataset
        /// directly, which adds no handlers.
        /// </summary>
        private void InitCategoryPicker(List<Category> categories)
        {
            defaultCategoryPicker.Title = AppResources.DefaultCategory;
            // With WhenFinished, iOS raises SelectedIndexChanged only once the user confirms a
            // row, not on every scroll step.
            defaultCategoryPicker.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            defaultCategoryPicker.SelectedIndexChanged += OnCategoryPickerSelectedIndexChanged;
            defaultCategoryPicker.Unfocused += OnCategoryPickerUnfocused;
            SetCategoryPickerDataset(categories);
        }

        private void SetCategoryPickerDataset(List<Category> categories)
        {
            // Index 0 is the "None" entry inserted below, so a brand with no saved default ends up
            // on it.
            defaultCategoryIndex = 0;
            var currentBrand = Settings.ChosenBusinessUnitCountry;
            // Works on a copy, so the placeholder is not added to the caller's list.
            var categoriesToSetInPicker = new List<Category>(categories);
            // The placeholder moves every real category down by one index, so picker index 0
            // always means no default.
            categoriesToSetInPicker.Insert(0, new Category { Name = AppResources.None });
            // The handler is detached while the items and the index are set from code, so loading
            // the screen never writes the default back into Settings.
            defaultCategoryPicker.SelectedIndexChanged -= OnCategoryPickerSelectedIndexChanged;
            defaultCategoryPicker.ItemsSource = categoriesToSetInPicker;
            var brandSettings = Settings.DefaultCategory;
            if (brandSettings != null && brandSettings.DefaultCategories != null && brandSettings.DefaultCategories.Count > 0)
            {
                // The saved default is looked up by the brand's business unit and country, so each
                // brand keeps its own choice.
                var defaultCategory = Settings.DefaultCategory.DefaultCategories.Find(dc => dc.BusinessUnitId == currentBrand.BusinessUnitId && dc.CountryId == currentBrand.CountryId);
                if (defaultCategory != null && defaultCategory.category != null)
                {
                    // FindIndex returns -1 when the saved category is no longer in the list; the
                    // clamp below turns that into 0 ("None").
                    defaultCategoryIndex = categoriesToSetInPicker.FindIndex(category => category.Id == defaultCategory.category.Id);
                    SetCategoryDefaultLabelText(defaultCategory.category);
                }
            }
            // Example: saved Id missing gives -1, which becomes 0; a match at position 3 stays 3.
            defaultCategoryIndex = defaultCategoryIndex > 0 ? defaultCategoryIndex : 0;
            defaultCategoryPicker.SelectedIndex = defaultCategoryIndex;
            defaultCategoryPicker.SelectedIndexChanged += OnCategoryPickerSelectedIndexChanged;
            // The label shows whatever item the picker ended on, including the "None" placeholder
            // when no saved match exists.
            SetCategoryDefaultLabelText((Category)defaultCategoryPicker.SelectedItem);
        }

        /// <summary>
        /// Builds a two-part label: the localized title in the normal font color, then the category
        /// in parentheses in the accent color. The category text comes from string concatenation,
        /// so it is whatever Category turns into as a string.
        /// </summary>
        private void SetCategoryDefaultLabelText(Category category)
        {
            defaultCategoryLabel.Text = string.Empty;
            var formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { Text = AppResources.DefaultCategory, ForegroundColor = ThemeHelper.AppFontColor, FontSize = ThemeHelper.AppFontSize });
            formattedString.Spans.Add(new Span { Text = "  (" + category + ")", ForegroundColor = ThemeHelper.AccentColor, FontSize = ThemeHelper.AppFontSize });
            defaultCategoryLabel.FormattedText = formattedString;
        }

        private void SetBrandLabelText(BusinessUnitCountry brand)
        {
            defaultBrandLabel.Text = string.Empty;
            var formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { Text = AppResources.ChooseBrand, ForegroundColor = ThemeHelper.AppFontColor, FontSize = ThemeHelper.AppFontSize });
            formattedString.Spans.Add(new Span { Text = "  (" + brand + ")", ForegroundColor = ThemeHelper.AccentColor, FontSize = ThemeHelper.AppFontSize });
            defaultBrandLabel.FormattedText = formattedString;
        }

        /// <summary>
        /// Unlike the other two label builders, this one takes LanguageName from the object instead
        /// of converting the whole object to a string.
        /// </summary>
        private void SetLanguageLabelText(CountryLanguage countryLanguage)
        {
            defaultLanguageLabel.Text = string.Empty;
            var formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { Text = AppResources.Language, ForegroundColor = ThemeHelper.AppFontColor, FontSize = ThemeHelper.AppFontSize });
            formattedString.Spans.Add(new Span { Text = "  (" + countryLanguage.LanguageName + ")", ForegroundColor = ThemeHelper.AccentColor, FontSize = ThemeHelper.AppFontSize });
            defaultLanguageLabel.FormattedText = formattedString;
        }

        /// <summary>
        /// Runs when the user commits a picker row. It records the index as committed, then updates
        /// or adds this brand's entry in the saved settings and writes the object back to
        /// Settings.DefaultCategory.
        /// </summary>
        void OnCategoryPickerSelectedIndexChanged(object sender, EventArgs e)
        {
            defaultCategoryIndex = defaultCategoryPicker.SelectedIndex;
            Category category = null;
            // SelectedItem is null when no row is selected; in that case the label is left
            // unchanged at the end.
            if (defaultCategoryPicker.SelectedItem != null && defaultCategoryPicker.SelectedItem is Category)
            {
                category = (Category)defaultCategoryPicker.SelectedItem;
            }
            var currentBrand = Settings.ChosenBusinessUnitCountry;
            var brandSettings = Settings.DefaultCategory;
            DefaultCategory defaultCategory;
            if (brandSettings != null && brandSettings.DefaultCategories != null && brandSettings.DefaultCategories.Count > 0)
            {
                defaultCategory = brandSettings.DefaultCategories.Find(dc => dc.BusinessUnitId == currentBrand.BusinessUnitId && dc.CountryId == currentBrand.CountryId);
                if (defaultCategory != null)
                {
                    // Choosing the "None" row stores the placeholder Category as this brand's
                    // default.
                    defaultCategory.category = (Category)defaultCategoryPicker.SelectedItem;
                }
                else
                {
                    brandSettings.DefaultCategories.Add(new DefaultCategory(currentBrand, (Category)defaultCategoryPicker.SelectedItem));
                }
                Settings.DefaultCategory = brandSettings;
            }
            else
            {
                // Reached when there are no settings, no list, or an empty list. The three
                // branches below build whichever of these is missing and put the new entry into
                // it.
                defaultCategory = new DefaultCategory(currentBrand, (Category)defaultCategoryPicker.SelectedItem);
                if (brandSettings == null)
                {
                    brandSettings = new BrandSettings
                    {
                        DefaultCategories = new List<DefaultCategory>
                        {
                            defaultCategory
                        }
                    };
                }
                else if (brandSettings.DefaultCategories == null)
                {
                    brandSettings.DefaultCategories = new List<DefaultCategory>
                    {
                        defaultCategory
                    };
                }
                else
                {
                    brandSettings.DefaultCategories.Add(defaultCategory);
                }
                Settings.DefaultCategory = brandSettings;
            }
            if (category != null)
            {
                SetCategoryDefaultLabelText(category);
            }
        }

        /// <summary>
        /// Puts the picker back on the last committed index with the handler detached, so snapping
        /// back never writes to Settings.
        /// </summary>
        void OnCategoryPickerUnfocused(object sender, EventArgs e)
        {
            defaultCategoryPicker.SelectedIndexChanged -= OnCategoryPickerSelectedIndexChanged;
            defaultCategoryPicker.SelectedIndex = defaultCategoryIndex;
            defaultCategoryPicker.SelectedIndexChanged += OnCategoryPickerSelectedIndexChanged;
        }

        /// <summary>
        /// Both outcomes end with EndRefresh. A pull-to-refresh only swaps the picker and list
        /// data, while a first load also wires the picker and hands the page to the list.
        /// language?.Id sends null when no language has been chosen.
        /// </summary>
        private void RefreshCategoriesFromApi(bool retried = false)
        {
            var currentBrand = Settings.ChosenBusinessUnitCountry;
            var language = Settings.ChosenLanguage;
            ApiHelper.GetCategoriesWithDocuments(currentBrand.BusinessUnitId, currentBrand.CountryId, language?.Id, (isSuccess, response) =>
            {
                if (isSuccess && response is CategoriesWithDocumentsResponse responseCategory)
                {
                    // Documents are stored before the UI update is posted, so they are already set
                    // when the lists are rebuilt.
                    DocumentsHolder.Instance().setDocuments(responseCategory.Documents);
                    if (categoryList.IsRefreshing)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            SetCategoryPickerDataset(responseCategory.Categories);
                            categoryList.SetDataset(new Category(responseCategory.Categories));
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            InitCategoryPicker(responseCategory.Categories);
                            categoryList.InitCategory(new Category(responseCategory.Categories), this);
                        });
                    }
                }
                else
                {
                    // The first failure that has a response goes to Utils.RequestUnsuccesful with
                    // two continuations. One requests again with retried set; the other starts
                    // over with the flag cleared. A second failure, or a null response, shows the
                    // generic error dialog.
                    if (!retried && response != null)
                    {
                        Utils.RequestUnsuccesful(response, retried, this, () =>
                        {
                            RefreshCategoriesFromApi(true);
                        }, InvalidCredidentials, () =>
                        {
                            RefreshCategoriesFromApi();
                        });
                    }
                    else
                    {
                        Utils.DisplaySomethingWentWrongDialog(this);
                    }
                }
                // Runs on the callback's own thread, outside the posted block, so the refresh
                // indicator can stop before the new data is applied.
                categoryList.EndRefresh();
            });
        }

        /// <summary>
        /// On success the list is reloaded by starting its refresh instead of removing the item
        /// locally; a failed delete is not reported.
        /// </summary>
        private void DeleteNotification(int id)
        {
            ApiHelper.DeleteNotification(id, (isSuccess, response) =>
            {
                if (isSuccess)
                {
                    notificationList.BeginRefresh();
                }
            });
        }

        /// <summary>
        /// Fetches notifications from the last daysPeriodOfLastNotifications days for the chosen
        /// brand. Refresh and failure handling follow the same pattern as RefreshCategoriesFromApi.
        /// </summary>
        private void RefreshNotificationsFromApi(bool retried = false)
        {
            ApiHelper.GetUserNotifications(daysPeriodOfLastNotifications, Settings.ChosenBusinessUnitCountry, (isSuccess, response) =>
            {
                if (isSuccess)
                {
                    // The cast assumes a successful response is always a List<Notification>; any
                    // other type throws inside the callback.
                    var responseNotifications = (List<Notification>)response;
                    if (notificationList.IsRefreshing)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            notificationList.SetDataset(responseNotifications);
                            // The badge is read after SetDataset, so it counts the new data.
                            tabNotification.BadgeCount = notificationList.UnreadCount;
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            notificationList.Init(this, responseNotifications);
                            tabNotification.BadgeCount = notificationList.UnreadCount;
                        });
                    }
                }
                else
                {
                    if (!retried && response != null)
                    {
                        Utils.RequestUnsuccesful(response, retried, this, () =>
                        {
                            RefreshNotificationsFromApi(true);
                        }, InvalidCredidentials, () =>
                        {
                            RefreshNotificationsFromApi();
                        });
                    }
                    else
                    {
                        Utils.DisplaySomethingWentWrongDialog(this);
                    }
                }
                notificationList.EndRefresh();
            });
        }

        /// <summary>
        /// Adds a gradient behind the menu only when the theme gives at least two colors and a
        /// gradient model can be built from them. Each call adds another GradientView and another
        /// SizeChanged handler.
        /// </summary>
        private void InitMenuBackground()
        {
            if (ThemeHelper.BackgroundMenuColors != null && ThemeHelper.BackgroundMenuColors.Length > 1)
            {
                GradientModel gradientModel = ThemeHelper.GetGradientModel(ThemeHelper.BackgroundMenuColors);
                if (gradientModel != null)
                {
                    GradientView gradientView = new GradientView
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    BackgroundMenuHolder.Children.Add(gradientView);
                    gradientView.setBindings(gradientModel);
                    // The gradient is sized to the page content width and the tab item height, not
                    // to the tab control, and is updated each time the tab control changes size.
                    tabControl.SizeChanged += (s, e) =>
                    {
                        gradientModel.ViewWidth = Content.Width;
                        gradientModel.ViewHeight = tabItemHeight;
                    };
                }
            }
        }
    }
}
