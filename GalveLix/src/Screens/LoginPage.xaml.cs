/*
 * Signs the user in with an email and password or through single sign-on, and turns the result
 * into a session or an alert. The two routes both go through ApiHelper, and both callbacks end in
 * SignedIn on success or in SignInFailed otherwise. Work on the page's navigation and alerts that
 * starts in those callbacks is posted to the main thread.
 */
using System;
using System.Net;
using GalveLix.Helpers;
using GalveLix.Interfaces;
using GalveLix.Models.Communication.Responses;
using GalveLix.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens
{
    /// <summary>
    /// Sign-in with email and password or through single sign-on. A new session stores the token,
    /// the credentials SessionHelper signs in again with, and goes on to the splash page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Escaped with Uri.EscapeDataString before it goes into the authorize URL below.
        /// </summary>
        private const string SSORedirectUri = "mellatec://signin";

        public LoginPage()
        {
            InitializeComponent();

            btnSignIn.Clicked += (s, e) =>
            {
                // The double-click guard is posted to the main thread and not awaited, so SignIn
                // starts at once in the same click.
                Device.BeginInvokeOnMainThread(async () => await Utils.PreventDoubleClick(s as View));
                SignIn();
            };

            btnSSO.Clicked += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(async () => await Utils.PreventDoubleClick(s as View));
                // Fills the SSO_AUTHORIZE format with the escaped redirect URI, a fresh GUID in
                // "N" form (32 hex digits, no hyphens) and the escaped, trimmed email. A null
                // email field gives an empty string rather than an exception.
                var source = string.Format(ApiHelper.SSO_AUTHORIZE, Uri.EscapeDataString(SSORedirectUri), Guid.NewGuid().ToString("N"), Uri.EscapeDataString(emailInput.Text?.Trim() ?? ""));
                // OnAuthorizationCode is handed to SSOLoginPage as the callback for the code it
                // receives.
                Navigation.PushAsync(new SSOLoginPage(source, AppResources.SignInSSO, OnAuthorizationCode), false);
            };

            btnForgotPassword.Clicked += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(async () => await Utils.PreventDoubleClick(s as View));
                Navigation.PushAsync(new ResetPasswordPage(), false);
            };
        }

        private void SignIn()
        {
            var email = emailInput.Text?.Trim();
            var password = passwordInput.Text;
            // The email is trimmed, so an email of only spaces is refused, but the password is
            // not, so a password of spaces passes this check.
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                DisplayAlert(AppResources.EmptyField, AppResources.FillEmailAndPassword, AppResources.ButtonOK);
                return;
            }

            // Email and password are stored only once the server accepts them, and before SignedIn
            // writes the token.
            ApiHelper.SignIn(email, password, (isSuccess, response) =>
            {
                if (isSuccess && response is SignInResponse signIn)
                {
                    Settings.UserEmail = email;
                    Settings.UserPassword = password;
                    SignedIn(signIn);
                }
                else
                {
                    SignInFailed(response);
                }
            });
        }

        private void OnAuthorizationCode(string code, string sessionState, string state, string redirectUri)
        {
            ApiHelper.SignInSSO(code, sessionState, state, redirectUri, (isSuccess, response) =>
            {
                if (isSuccess && response is SignInResponse signIn)
                {
                    // An SSO session clears any stored password credentials, so an earlier
                    // password sign-in does not linger.
                    Settings.UserEmail = null;
                    Settings.UserPassword = null;
                    SignedIn(signIn);
                }
                else
                {
                    SignInFailed(response);
                }
            });
        }

        private void SignedIn(SignInResponse signIn)
        {
            Settings.UserToken = signIn.Token;
            Settings.UserNickname = signIn.Nickname;
            Settings.IsSSOUser = signIn.IsSSOUser;

            Device.BeginInvokeOnMainThread(async () =>
            {
                // The splash page replaces this one, so Back cannot return to sign-in.
                Navigation.InsertPageBefore(new SplashPage(), this);
                await Navigation.PopAsync(false);
            });
        }

        /// <summary>
        /// Only a 401 status counts as wrong credentials, and a NetworkStatus gets the network
        /// alert. A null response or any other status gets the generic dialog.
        /// </summary>
        private void SignInFailed(object response)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (response is HttpStatusCode status && status == HttpStatusCode.Unauthorized)
                    await DisplayAlert(AppResources.LoginError, AppResources.WrongCredentials, AppResources.ButtonOK);
                else if (response is NetworkStatus network)
                    await NetworkHelper.DisplayNetworkAlert(this, network, false);
                else
                    Utils.DisplaySomethingWentWrongDialog(this);
            });
        }
    }
}
