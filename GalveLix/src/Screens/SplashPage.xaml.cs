/*
 * Decides where the app starts once this screen appears. Without a stored user token it opens the
 * login page. When the last chosen brand has a saved default category, it loads that category's
 * documents and opens the category. Otherwise it fetches business units, picks a brand and opens
 * the dashboard. Failed calls fall back to a retry, a re-login through SessionHelper, or the login
 * page. Every navigation pushes the next page and then removes this one from the stack.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net;

using GalveLix.Interfaces;
using GalveLix.Models;
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using GalveLix.Resx;

namespace GalveLix.Screens
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SplashPage : ContentPage
	{
		public SplashPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			/* Adjust Margin for status bar in Android device */
			if (Device.RuntimePlatform == Device.Android)
				logo_left.Margin = new Thickness(0, 0, 0, App.StatusBarHeight);

			// No token means no authenticated call can be made, so the user goes straight to
			// login.
			if (string.IsNullOrWhiteSpace(Settings.UserToken))
			{
				Device.BeginInvokeOnMainThread(() => GoToLogin());
				return;
			}

			BusinessUnitCountry lastBrand = Settings.ChosenBusinessUnitCountry;
			BrandSettings brandSettings = Settings.DefaultCategory;
            if (brandSettings != null && lastBrand != null && brandSettings.DefaultCategories != null && brandSettings.DefaultCategories.Count > 0)
			{
				// if there exists a default category for the current brand use it
				DefaultCategory defaultCategory = brandSettings.DefaultCategories.Find(dc => (dc.BusinessUnitId == lastBrand.BusinessUnitId && dc.CountryId == lastBrand.CountryId));
				// A category whose name equals AppResources.None counts as no default, so the
				// business unit path runs instead.
				if (defaultCategory != null && defaultCategory.category != null && !string.IsNullOrEmpty(defaultCategory.category.Name) && defaultCategory.category.Name != AppResources.None)
				{
					GetDocumentsFromApi(defaultCategory.category);
					return;
				}
			}
			AttemptGetData();
		}

		private void AttemptGetData()
		{
			ApiHelper.GetBusinessUnits(async (isSuccess, response) =>
			{
				if (isSuccess)
				{
					var businessInformations = (Models.Communication.Responses.BusinessInformations)response;
					// With no business units the user has no brand to work in, which is reported
					// as access denied before returning to login.
					if (businessInformations.BusinessUnitsCountries.Count > 0)
					{
						Settings.SavedBusinessInformations = businessInformations;
						// The brand flagged IsDefault wins; otherwise the first entry is used,
						// which exists because the count was checked above.
						Settings.ChosenBusinessUnitCountry = businessInformations.BusinessUnitsCountries.Find(brand => brand.IsDefault) ?? businessInformations.BusinessUnitsCountries[0];

						ThemeHelper.SetChosenBrand(Settings.ChosenBusinessUnitCountry);
						Device.BeginInvokeOnMainThread(() => GoToDashboard());
					}
					else
					{
						await DisplayAlert(AppResources.AccessDenied, AppResources.NoBrandsAvailable, AppResources.ButtonOK);
						Device.BeginInvokeOnMainThread(() => GoToLogin());
					}
				}
				else
				{
					if (response is null)
					{
						Utils.DisplaySomethingWentWrongDialog(this);
					}
					else if (response is NetworkStatus && ((NetworkStatus)response) == NetworkStatus.NotSupported || response is NetworkStatus && (NetworkStatus)response == NetworkStatus.NotReachable)
					{
						// When the network alert returns true the whole fetch is repeated from the
						// start; otherwise the user is sent to login.
						if (await NetworkHelper.DisplayNetworkAlert(this, (NetworkStatus)response, true))
							AttemptGetData();
						else
							Device.BeginInvokeOnMainThread(() => GoToLogin());
					}
					else if (response is HttpStatusCode && ((HttpStatusCode)response) == HttpStatusCode.Forbidden || response is HttpStatusCode && ((HttpStatusCode)response) == HttpStatusCode.Unauthorized)
					{
						// A forbidden or unauthorized reply with a stored token is treated as an
						// expired session: a fresh login is attempted, which leads to the
						// dashboard or the login page.
						if (Settings.UserToken != null)
						{
							SessionHelper.AttemptLogin(this, GoToDashboard, GoToLogin);
						}
						else
						{
							await NetworkHelper.DisplayHttpAlert(this, (HttpStatusCode)response, false);
							Device.BeginInvokeOnMainThread(() => GoToLogin());
						}
					}
					else
					{
						// Any other failure is shown as an HTTP alert and then ends at the login
						// page.
						await NetworkHelper.DisplayHttpAlert(this, (HttpStatusCode)response, false);
						Device.BeginInvokeOnMainThread(() => GoToLogin());
					}
				}
			});
		}

		private void GetDocumentsFromApi(Category defaultCategory)
		{
			// OnAppearing only calls this after finding a non-null brand. The language may be
			// null, in which case a null id is passed.
			BusinessUnitCountry lastBrand = Settings.ChosenBusinessUnitCountry;
			// Get the default language
			Language defalutlanguage = Settings.ChosenLanguage;
			ApiHelper.GetCategoriesWithDocuments(lastBrand.BusinessUnitId, lastBrand.CountryId, defalutlanguage?.Id, (isSuccess, response) =>
			{
				if (isSuccess)
				{
					var documents = (Models.Communication.Responses.CategoriesWithDocumentsResponse)response;
					// Stores the documents in the shared holder before the category page is
					// opened.
					DocumentsHolder.Instance().setDocuments(documents.Documents);
					ThemeHelper.SetChosenBrand(Settings.ChosenBusinessUnitCountry);
					Device.BeginInvokeOnMainThread(() => GoToDefaultCategory(defaultCategory));
				}
				else
				{
					// If the documents cannot be loaded, the business unit path runs instead,
					// which ends on the dashboard rather than the category.
					AttemptGetData();
				}
			});
		}

		public async void GoToLogin()
		{
			await Navigation.PushAsync(new LoginPage(), false);
			// Removed after the push so that going back never returns to the splash screen.
			Navigation.RemovePage(this);
		}

		public async void GoToDashboard()
		{
			await Navigation.PushAsync(new DashboardPage(), false);
			Navigation.RemovePage(this);
		}
        
		public async void GoToDefaultCategory(Category defaultCategory)
		{
			CategoryPage categoryPage = new CategoryPage(defaultCategory, true);
			await Navigation.PushAsync(categoryPage, false);
            Navigation.RemovePage(this);
		}
	}
}
