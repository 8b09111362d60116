/*
 * Shows a sign-in web page in a WebView and watches each navigation for the redirect URI named in
 * the starting URL's redirect_uri query value. When the WebView heads to that URI with a code, the
 * page reads code, state and session_state, passes them to the caller's callback, cancels the load
 * and pops itself. The back button pops the page without calling the callback.
 */
using System;
using System.Net.Http;
using System.Web;
using Newtonsoft.Json;
using GalveLix.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SSOLoginPage : ContentPage
    {
        /// <summary>
        /// Null when the source is blank or its query has no redirect_uri; then no navigation is
        /// ever intercepted.
        /// </summary>
        readonly string mivoVikRedirectUri;
        private AuthorizationCodeCallback onSuccessCallback;

        public delegate void AuthorizationCodeCallback(string code, string sessionState, string state, string redirectUri);

        public SSOLoginPage(string source, string title,  AuthorizationCodeCallback onSuccessCallback)
        {           
            InitializeComponent();

            labelTitle.Text = title;
            // A non-blank source must be an absolute URI, or new Uri throws here.
            mivoVikRedirectUri = GetMivoVikRedirectUri(source);
            this.onSuccessCallback = onSuccessCallback;

            webView.Source = source;
            webView.Navigating += WebView_Navigating;

            // When Back Button Tapped (Support for Android) 
            btnBack.Clicked += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(async () => await Utils.PreventDoubleClick((View)s));
                OnBackButtonPressed();
            };
        }

        /// <summary>
        /// Returning true stops the platform's own back handling, so only the manual pop runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () => {
                await Navigation.PopAsync(false);
            });

            return true;
        }

        private string GetMivoVikRedirectUri(string url)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                var uri = new Uri(url);
                return GetParam(uri, "redirect_uri");
            }
            return null;
        }

        private string GetParam(Uri uri, string paramName)
        {
            // Only the query part is read, so values after '#' are not seen.
            var query = HttpUtility.ParseQueryString(uri.Query);
            return query.Get(paramName);
        }

        private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // This is a prefix match, so any URL that starts with the redirect URI and contains
            // "code=" anywhere is taken.
            if (mivoVikRedirectUri != null && e.Url.StartsWith(mivoVikRedirectUri) && e.Url.Contains("code="))
            {
                // Fix User Second Login
                // '#code' Workaround
                Uri uri = new Uri(e.Url.Replace("#code", "?code"));

                // After the replace, a URL ending in "#code=abc&state=x" gives code "abc" and
                // state "x"; an absent name gives null.
                var code = GetParam(uri, "code");
                var state = GetParam(uri, "state");
                var sessionState = GetParam(uri, "session_state");

                onSuccessCallback.Invoke(code, sessionState, state, mivoVikRedirectUri);

                // Cancelling keeps the WebView from loading the redirect URI itself.
                e.Cancel = true;
                Navigation.PopAsync(false);
            }

        }


    }
}
