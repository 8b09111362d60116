using GalveLix.Screens.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens.Quizwanie
{
    /// <summary>
    /// The quiz home: the lobby (new challenges and the user's challenges) and the rankings. The
    /// game is loaded again whenever the page shows and on the navbar's refresh button.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuizDashboard : BaseContentPage
    {
        public QuizDashboard()
        {
            InitializeComponent();
            lobby.InitComponents(this);
            ranking.Refresh();
            navBar.SetRefreshBtnVisibility(true);
            navBar.SetRefreshBtnAction(() => lobby.RefreshView());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            lobby.RefreshView();
            ranking.Refresh();
        }
    }
}
