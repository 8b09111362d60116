/*
 * Collects an email address, checks that it is filled in and matches a pattern, then calls
 * ApiHelper.ResetPassword. On success the page is replaced by ResetPasswordCompletePage; on
 * failure an alert is chosen from the type and value of the response. The reset button is disabled
 * on click and re-enabled on each validation exit and again when the API callback runs.
 * InitBackgroundLogin creates two gradient models, and OnAppearing sizes them to the containers
 * they fill.
 */
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using GalveLix.Interfaces;
using GalveLix.Resx;
using System;
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ResetPasswordPage : ContentPage
	{
        private string emailRegex;
        private GradientModel buttonGradientModel, iconGradientModel;

		public ResetPasswordPage()
		{
            emailRegex = @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";
			InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
                customNavbar.Margin = new Thickness(0, 20, 0, 0);

            resetBtn.Clicked += (s, e) =>
            {
                // The button is disabled before the request so repeated taps start no second
                // request. SendResetRequest or its callback turns it back on.
                Device.BeginInvokeOnMainThread(()=> resetBtn.IsEnabled = false);
                SendResetRequest();
            };
            
            InitBackgroundLogin();

            btnBack.Clicked += (s, e) =>
            {
                // PreventDoubleClick is queued on the main thread while OnBackButtonPressed runs
                // straight away and pops the page.
                Device.BeginInvokeOnMainThread(async () => await Utils.PreventDoubleClick((View)s));
                OnBackButtonPressed();
            };

            if (Device.Idiom == TargetIdiom.Tablet)
                background_image.Source = "login_banner_tab";

            background_image.SizeChanged += Utils.ExpandableImageAspectRatio;
        }

        /// <summary>
        /// Returning true marks the back press as handled. The pop runs without animation and is
        /// queued on the main thread.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync(false));
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.iOS)
                DependencyService.Get<IStatusBarStyle>()?.SetStatusBarStyle(true);

            // Each gradient model takes the current width and height of its container.
            if (buttonGradientModel != null)
            {
                buttonGradientModel.ViewWidth = resetContainer.Width;
                buttonGradientModel.ViewHeight = resetContainer.Height;
            }
            if (iconGradientModel != null)
            {
                iconGradientModel.ViewWidth = userEmailContainer.Width;
                iconGradientModel.ViewHeight = userEmailContainer.Height;
            }
        }

        private void SendResetRequest()
        {
            if (string.IsNullOrEmpty(emailInput.Text))
            {
                // Empty or null text stops here without a request, and the button is enabled
                // again.
                DisplayAlert(AppResources.EmptyField, AppResources.FillEmail, AppResources.ButtonOK);
                Device.BeginInvokeOnMainThread(()=> resetBtn.IsEnabled = true);
                return;
            }
            if (!Regex.IsMatch(emailInput.Text, emailRegex, RegexOptions.IgnoreCase))
            {
                DisplayAlert(string.Empty, AppResources.EmailWrongFormat, AppResources.ButtonOK);
                Device.BeginInvokeOnMainThread(() => resetBtn.IsEnabled = true);
                return;
            }

            ApiHelper.ResetPassword(emailInput.Text, (isSuccess, response) =>
            {
                // The button is re-enabled on every callback path, success or failure.
                Device.BeginInvokeOnMainThread(() => resetBtn.IsEnabled = true);

                if (isSuccess)
                {
                    ActivityIndicatorPopup.Instance.Dismiss(false);
                    Device.BeginInvokeOnMainThread(() => 
                    {
                        // The completion page is inserted beneath this page and this page is then
                        // popped. This leaves the completion page on top, with this page gone from
                        // the back stack.
                        Navigation.InsertPageBefore(new ResetPasswordCompletePage(), this);
                        Navigation.PopAsync(false);
                    });
                }
                else
                {
                    ActivityIndicatorPopup.Instance.Dismiss(false);
                    // Checks run in order: null shows a generic error; NetworkStatus Error or
                    // NotReachable shows a network alert; 401 and 403 show their own messages; any
                    // other HttpStatusCode shows a general HTTP alert. A response of any other
                    // type shows nothing.
                    if (response == null)
                        Utils.DisplaySomethingWentWrongDialog(this);
                    else if((response is NetworkStatus && (NetworkStatus)response == NetworkStatus.Error) || (response is NetworkStatus && (NetworkStatus)response == NetworkStatus.NotReachable))
                        NetworkHelper.DisplayNetworkAlert(this, (NetworkStatus)response, false);
                    else if (response is HttpStatusCode && (HttpStatusCode)response == HttpStatusCode.Unauthorized)
                        DisplayAlert(AppResources.LoginError, AppResources.UserNotFound, AppResources.ButtonOK);
                    else if (response is HttpStatusCode && (HttpStatusCode)response == HttpStatusCode.Forbidden)
                        DisplayAlert(AppResources.AccessDenied, AppResources.NoBrandsAvailable, AppResources.ButtonOK);
                    else if(response is HttpStatusCode)
                        NetworkHelper.DisplayHttpAlert(this, (HttpStatusCode)response, false);
                }
            });
        }

        private void InitBackgroundLogin()
        {
            // Both models use the same two orange colours, and only the icon model runs left to
            // right.
            iconGradientModel = ThemeHelper.GetGradientModel(new[] {Color.FromRgb(255, 144, 00), Color.FromRgb(255, 120, 00)});
            iconGradientModel.LeftToRight = true;
            userIconBackground.setBindings(iconGradientModel);

            buttonGradientModel = ThemeHelper.GetGradientModel(new[] { Color.FromRgb(255, 144, 00), Color.FromRgb(255, 120, 00) });
            resetGradient.setBindings(buttonGradientModel);
        }
	}
}
