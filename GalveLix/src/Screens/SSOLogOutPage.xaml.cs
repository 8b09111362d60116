/*
 * Shows a sign-out web page and works out when sign-out has finished. It does this in two ways.
 * WebView_Navigating watches for the address given in the source URL's post_logout_redirect_uri
 * query parameter. On iOS only, WebView_Navigated also reacts when a Microsoft logout-session page
 * finishes loading, and clears cookies first. Either path ends by calling the supplied callback.
 */
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using GalveLix.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SSOLogOutPage : ContentPage
    {
        
        /// <summary>
        /// Null when the source is blank or has no post_logout_redirect_uri parameter, which turns
        /// off the redirect check.
        /// </summary>
        readonly string amSpaceRedirectUri;

        readonly LogOutCallback onSuccessCallback;

        public SSOLogOutPage(string source, string title, LogOutCallback onSuccessCallback)
        {
            InitializeComponent();
            labelTitle.Text = title;
            amSpaceRedirectUri = GetAmSpaceRedirectUri(source);
            this.onSuccessCallback = onSuccessCallback;
            webView.Source = source;
            
            webView.Navigating += WebView_Navigating;

            webView.Navigated += WebView_Navigated;
            btnBack.Clicked += (s, e) => 
            {
                 // The double-click guard is only queued on the main thread, while the back
                 // handling runs at once.
                 Device.BeginInvokeOnMainThread(async () => {await Utils.PreventDoubleClick (s as View);}); OnBackButtonPressed();
            };
        }

        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS && e.Url.StartsWith("https://login.microsoftonline.com") && e.Url.EndsWith("oauth2/v2.0/logoutsession"))
            {
                // After a two-second wait with the indicator shown, cookies are cleared and the
                // callback runs; this path does not pop the page itself.
                Task.Run(async () =>
                {
                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        ActivityIndicatorPopup.Instance.Show();
                        await Task.Delay(2000);
                        DependencyService.Get<ICookieCleaner>().Clear();
                        ActivityIndicatorPopup.Instance.Dismiss();
                    });

                    await Device.InvokeOnMainThreadAsync(()=> 
                    {
                        onSuccessCallback();
                    });
                });
            }
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopAsync(false);
            });
            // Returning true stops the platform's own back handling.
            return true;
        }

        private string GetAmSpaceRedirectUri(string url)
        {
            if (!String.IsNullOrWhiteSpace(url))
            {
                // new Uri throws for a string that is not a valid absolute URI.
                return GetParam(new Uri(url), "post_logout_redirect_uri");
            }
            return null;
        }

        string GetParam(Uri uri, string paramName)
        {
            return System.Web.HttpUtility.ParseQueryString(uri.Query).Get(paramName);
        }

        private void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // This is a prefix match, so the redirect plus any query string also counts; the load
            // is cancelled and the page popped.
            if (amSpaceRedirectUri != null && e.Url.StartsWith(amSpaceRedirectUri))
            {
                onSuccessCallback();
                e.Cancel = true;
                Navigation.PopAsync(false);
            }
        }

        public delegate void LogOutCallback();
    }
}
