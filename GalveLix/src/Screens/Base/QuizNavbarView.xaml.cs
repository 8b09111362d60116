/*
 * Navigation bar for quiz screens with settings, back and refresh buttons. Each click plays the
 * default button sound and queues Utils.PreventDoubleClick for the clicked view before acting.
 * Settings pushes a QuizSettingsPage, back runs a page-supplied action or pops the page, and
 * refresh runs a supplied action if one exists. Pages configure the bar through the setter
 * methods, and the click handlers read the callbacks at click time, so setters work whenever they
 * are called.
 */
using GalveLix.Helpers;
using GalveLix.Screens.Quizwanie;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens.Base
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizNavbarView : ContentView
    {
        // fields
        private Action btnRefreshAction;
        /// <summary>
        /// When null, the back button pops the current page without animation instead.
        /// </summary>
        private Action customBackAction;

        // public
        public Thickness iOSOnlyMargin = new Thickness(0, 20, 0, 0);

        // constructor
        public QuizNavbarView()
        {
            InitCommon();

            // Applied once here, so changing iOSOnlyMargin after construction does not move the
            // navbar.
            if (Device.RuntimePlatform == Device.iOS)
                customNavbar.Margin = iOSOnlyMargin;
        }

        // methods
        void InitCommon()
        {
            // Must run before the handlers are attached, since the buttons come from the XAML.
            InitializeComponent();

            btnSettings.Clicked += (s, e) =>
            {
                AudioHelper.Play(AudioHelper.SoundEffects.DefaultButton);
                // Queued, not awaited, so the navigation below starts without waiting for it.
                Device.BeginInvokeOnMainThread(async () => { await Utils.PreventDoubleClick(s as View); });
                Navigation.PushAsync(new QuizSettingsPage(), false);
            };

            btnBack.Clicked += (s, e) =>
            {
                AudioHelper.Play(AudioHelper.SoundEffects.DefaultButton);
                Device.BeginInvokeOnMainThread(async () => { await Utils.PreventDoubleClick(s as View); });

                if (customBackAction != null)
                    customBackAction.Invoke();
                else
                    Navigation.PopAsync(false);
            };

            btnRefresh.Clicked += (s, e) =>
            {
                AudioHelper.Play(AudioHelper.SoundEffects.DefaultButton);
                Device.BeginInvokeOnMainThread(async () => { await Utils.PreventDoubleClick(s as View); });

                // With no action set, clicking only plays the sound.
                btnRefreshAction?.Invoke();
            };
        }

        // overrides for page
        public void SetCustomBackOption(Action back)
        {
            // Passing null restores the default pop behaviour.
            customBackAction = back;
        }

        public void SetSettingsBtnVisibility(bool isVisible)
        {
            btnSettings.IsVisible = isVisible;
        }

        public void SetBackBtnVisibility(bool isVisible)
        {
            btnBack.IsVisible = isVisible;
        }

        public void SetRefreshBtnVisibility(bool isVisible)
        {
            btnRefresh.IsVisible = isVisible;
        }

        public void SetRefreshBtnEnabled(bool isEnabled)
        {
            btnRefresh.IsEnabled = isEnabled;
        }

        public void SetRefreshBtnAction(Action action)
        {
            btnRefreshAction = action;
        }
    }
}
