/*
 * Welcome page for a first visit to the quiz: its button plays the confirm sound and opens the
 * nickname page, passing this page along.
 */
using GalveLix.Helpers;
using GalveLix.Resx;
using GalveLix.Screens.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens.Quizwanie
{
    /// <summary>
    /// The first quiz visit: the rules and the way to choosing a nickname.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomeScreenPage : BaseContentPage
    {
        public WelcomeScreenPage()
        {
            InitializeComponent();
            navBar.SetSettingsBtnVisibility(false);
            btnSetUsername.ButtonText = AppResources.SetUsername.ToUpper();
            btnSetUsername.SetBtnAction(() =>
            {
                AudioHelper.Play(AudioHelper.SoundEffects.ConfirmButton);
                Navigation.PushAsync(new ChangeUsernamePage(this), false);
            });
        }
    }
}
