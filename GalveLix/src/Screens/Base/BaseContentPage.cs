/*
 * Gives derived screens shared page helpers: status-bar styling that runs only on the matching
 * platform through registered dependency services, a themed background built inside a
 * caller-supplied StackLayout, and a reset to the login screen. The background follows a fixed
 * order of choice. A background image URL wins. Otherwise a gradient is used when at least two
 * colors are set. Otherwise the plain theme color is used.
 */
using FFImageLoading.Forms;
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using GalveLix.Interfaces;
using Plugin.Settings;
using Xamarin.Forms;

namespace GalveLix.Screens.Base
{
    public class BaseContentPage : ContentPage
    {
        /// <summary>
        /// Each page gets its own popup instance, which subclasses can show and hide.
        /// </summary>
        protected ActivityIndicatorPopup activityIndicator = new ActivityIndicatorPopup();
        public Thickness iOSOnlyMargin = new Thickness(0, 20, 0, 0);
        public BaseContentPage():base()
        {

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        public void SetStatusBarColorForAndroid()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // The null-conditional call means nothing happens if no INavigationBarColor
                // implementation is registered.
                DependencyService.Get<INavigationBarColor>()?.SetStatusBarColor(ThemeHelper.PrimaryDarkColor);
            }
        }
        public void SetStatusBarLightThemeStyleForIos(bool lightTheme)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // As with Android, a missing IStatusBarStyle registration makes this a no-op;
                // lightTheme is passed through unchanged.
                DependencyService.Get<IStatusBarStyle>()?.SetStatusBarStyle(lightTheme);
            }
        }
        public void InitBackground(StackLayout backgroundHolder)
        {
            // Made transparent first so an added image or gradient shows through; only the final
            // branch replaces it with a solid color.
            backgroundHolder.BackgroundColor = Color.Transparent;
            if (!string.IsNullOrEmpty(ThemeHelper.BackgroundUrl))
            {
                CachedImage backgroundImage = new CachedImage
                {
                    Aspect = Aspect.AspectFill,
                    Source = ThemeHelper.BackgroundUrl,
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                };
                backgroundHolder.Children.Add(backgroundImage);
            }
            else if (ThemeHelper.BackgroundColors != null && ThemeHelper.BackgroundColors.Length > 1)
            {
                var model = ThemeHelper.GetGradientModel(ThemeHelper.BackgroundColors);
                if (model != null)
                {
                    var gradienView = new GradientView()
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand
                    };
                    backgroundHolder.Children.Add(gradienView);
                    gradienView.setBindings(model);
                    // Sizes the gradient model to the page's Content, not the holder. Each
                    // InitBackground call adds another child and another handler.
                    backgroundHolder.SizeChanged += (s, e) =>
                    {
                        model.ViewWidth = Content.Width;
                        model.ViewHeight = Content.Height;
                    };
                }
            }
            else
                backgroundHolder.BackgroundColor = ThemeHelper.BackgroundColor;
        }
        protected virtual async void InvalidCredidentials()
        {
            // Replacing MainPage with a new NavigationPage rooted at LoginPage discards the whole
            // navigation stack, so Back cannot return here.
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }
    }
}
