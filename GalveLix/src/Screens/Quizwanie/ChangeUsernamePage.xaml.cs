/*
 * Lets the user enter a new quiz nickname, checks it locally and sends it to the server through
 * ApiHelper. The previous page picks the mode. Coming from QuizSettingsPage, the page shows the
 * current nickname and a change header. From any other page it hides the current-name box and
 * shows the rules info. On success the cached user nickname is updated and navigation returns to
 * settings or swaps the welcome screen for the dashboard. Failed requests end in an error dialog
 * or in Utils.RequestUnsuccesful, which is given retry callbacks.
 */
using FFImageLoading.Forms;
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using GalveLix.Helpers.Controls.Behaviors;
using GalveLix.Resx;
using System;
using System.Text.RegularExpressions;
using UXDivers.Artina.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;
using GalveLix.Screens.Base;

namespace GalveLix.Screens.Quizwanie
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangeUsernamePage : BaseContentPage
    {
        private bool changeNickname = false;
        private const string nicknameInputRegex = @"[^\w\s]";
        private const string nicknameIllegalCharactersRegex = @"[\p{P}\p{S}]";
        private Page previousPage;

        /// <summary>
        /// The mode flag is worked out from the previous page's type before chaining, and
        /// previousPage is only stored after the private constructor has run.
        /// </summary>
        public ChangeUsernamePage(Page previousPage) : this(previousPage is QuizSettingsPage)
        {
            this.previousPage = previousPage;
        }

        private ChangeUsernamePage(bool changeNickname = false)
        {
            InitCommon();

            if (changeNickname)
            {
                // The field stays at its default false in the other mode, so it is only set here.
                this.changeNickname = changeNickname;
                InitChangeNickname();
            }
            else
            {
                currentUsernameContainer.IsVisible = false;
            }

            readRulesInfo.IsVisible = !changeNickname;
            navBar.SetSettingsBtnVisibility(false);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            nicknameInput.Focus();
        }

        protected override bool OnBackButtonPressed()
        {
            // The cast assumes the app's MainPage is a NavigationPage. Returning true always
            // consumes the hardware back press, so it pops only when this page is on top.
            if (((NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage is ChangeUsernamePage)
                Navigation.PopAsync(false);

            return true;
        }

        private void InitCommon()
        {
            InitializeComponent();
            btnChange.SetBtnAction(OnConfirmTapped);
            btnChange.ButtonText = AppResources.Change.ToUpper();
        }

        private void InitChangeNickname()
        {
            headerLabel.Text = AppResources.ChangeUsername.ToUpper();
            userName.Text =  QuizHelper.User != null ? QuizHelper.User.Nickname : Settings.UserNickname;
        }

        private void OnConfirmTapped()
        {
            AudioHelper.Play(AudioHelper.SoundEffects.ConfirmButton);
            // With no text this gives null, which the empty check in ValidateNickname catches.
            var nickname = nicknameInput.Text?.Trim();

            if (ValidateNickname(nickname))
            {
                ChangeUserNickname(nickname);
            }
        }

        private bool ValidateNickname(string nickname)
        {
            bool validated = true;
            string msg = null;

            // For example, "  abc  " trims to "abc" (3 characters) and is rejected. A name over 25
            // characters gets the same too-short message.
            if (string.IsNullOrEmpty(nickname) || nickname.Length < 5 || nickname.Length > 25)
            {
                validated = false;
                msg = AppResources.NicknameToShort;
            }
            else if (Regex.IsMatch(nickname, nicknameIllegalCharactersRegex, RegexOptions.IgnoreCase))
            {
                validated = false;
                msg = AppResources.IllegalCharactersNickname;
            }

            if (!validated)
            {
                // The alert is queued on the UI thread, and the method returns false without
                // waiting for it.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(AppResources.Information, msg, AppResources.Close);
                });
            }

            return validated;
        }

        private void ChangeUserNickname(string nickname, bool retried = false)
        {
            ApiHelper.SetQuizUserNickname(nickname, (bool isSuccess, object response) =>
            {
                if (isSuccess)
                {
                    QuizHelper.User.Nickname = nickname;
                    if (previousPage is QuizSettingsPage)
                    {
                        Navigation.PopAsync(false);
                    }
                    else if (previousPage is WelcomeScreenPage)
                    {
                        // The dashboard goes in below the welcome page, and then both pages are
                        // removed, leaving the dashboard on top. For any other previous page,
                        // nothing navigates.
                        Navigation.InsertPageBefore(new QuizDashboard(), previousPage);
                        Navigation.RemovePage(previousPage);
                        Navigation.RemovePage(this);
                    }
                }
                else
                {
                    // A failure after one retry, or with no response, stops at the generic dialog.
                    if (retried || response == null)
                    {
                        Utils.DisplaySomethingWentWrongDialog(this);
                    }
                    else
                    {
                        // The first callback repeats the request marked as retried, so a second
                        // failure ends at the generic dialog. The second callback repeats it
                        // unmarked.
                        Utils.RequestUnsuccesful(response, retried, this, () => ChangeUserNickname(nickname, true), InvalidCredidentials, () => ChangeUserNickname(nickname));
                    }
                }
            });
        }
    }
}
