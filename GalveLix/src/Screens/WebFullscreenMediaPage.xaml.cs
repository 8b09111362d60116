using GalveLix.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens
{
    /// <summary>
    /// A document, video or web page shown full screen. The screen may rotate while it is shown
    /// and goes back to portrait when it goes.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebFullscreenMediaPage : ContentPage
    {
        public WebFullscreenMediaPage(string url, string title)
        {
            InitializeComponent();
            labelTitle.Text = title;
            webView.Source = url;

            btnBack.Clicked += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(async () => await Utils.PreventDoubleClick(s as View));
                Navigation.PopAsync(false);
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Send(this, "allowLandScapePortrait");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Send(this, "preventLandScape");
        }
    }
}
