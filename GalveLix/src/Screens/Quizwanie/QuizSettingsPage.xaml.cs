/*
 * Sets up the player settings menu: two entries, each playing the default button sound and then
 * pushing the avatar or nickname page.
 */
using GalveLix.Helpers;
using GalveLix.Resx;
using GalveLix.Screens.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens.Quizwanie
{
    /// <summary>
    /// The player's settings: avatar and nickname.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizSettingsPage : BaseContentPage
    {
        public QuizSettingsPage()
        {
            InitializeComponent();
            // The navbar's settings button is hidden on this page.
            navBar.SetSettingsBtnVisibility(false);

            changeAvatarBtn.SetDescription(AppResources.ChangeAvatar);
            changeAvatarBtn.SetAction(() =>
            {
                AudioHelper.Play(AudioHelper.SoundEffects.DefaultButton);
                Navigation.PushAsync(new ChangeAvatarPage(), false);
            });

            changeUsernameBtn.SetDescription(AppResources.ChangeUsername);
            changeUsernameBtn.SetAction(() =>
            {
                AudioHelper.Play(AudioHelper.SoundEffects.DefaultButton);
                // This page is handed to ChangeUsernamePage.
                Navigation.PushAsync(new ChangeUsernamePage(this), false);
            });
        }
    }
}
