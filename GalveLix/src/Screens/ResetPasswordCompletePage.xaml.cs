/*
 * Page whose on-screen back button and system back both pop it without animation; on iOS it
 * offsets the navbar and sets the status bar style each time it appears.
 */
using System;
using GalveLix.Helpers;
using GalveLix.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordCompletePage : ContentPage
    {
        public ResetPasswordCompletePage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                customNavbar.Margin = new Thickness(0, 20, 0, 0);
            }

            btnBack.Clicked += (s, e) =>
            {
                Device.BeginInvokeOnMainThread(async () => {
                    await Utils.PreventDoubleClick((View)s);
                });
                // The double-click guard is only queued on the main thread, so the pop is
                // requested without waiting for it.
                OnBackButtonPressed();
            };
        }

        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () => {
                await Navigation.PopAsync(false);
            });
            // Returning true stops the default back handling, so the queued pop is the only
            // navigation.
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // The ?. skips the call when no IStatusBarStyle implementation is registered.
                DependencyService.Get<IStatusBarStyle>()?.SetStatusBarStyle(true);
            }
        }
    }
}
