/*
 * Lets the player search quiz users by the typed text and pick one to challenge. A text change
 * with more than three characters restarts a 500 ms debounce, and when it finishes PerformSearch
 * runs on the UI context and fills the list from the API. Selecting a row opens
 * ChallengeInvitationPopup. That popup's "invitationSentFromPopup" message runs the same
 * back-navigation path as the back button, which unsubscribes and pops this page.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using GalveLix.Interfaces;
using GalveLix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens
{
    public partial class SearchQuizUserPage : Base.BaseContentPage
    {

        /// <summary>
        /// Replaced and cancelled on every qualifying keystroke, so only the most recent delay can
        /// complete.
        /// </summary>
        CancellationTokenSource cancelThread = new CancellationTokenSource();
        static readonly int SEARCH_DELAY = 500;

        List<QuizUser> usersResult;

        public SearchQuizUserPage()
        {
            InitializeComponent();
            SubscribeToEvents();


            // Starts empty so the list has a valid source before any search finishes.
            usersResult = new List<QuizUser>();
            search.Keyboard = Keyboard.Create(KeyboardFlags.All);

            Appearing += SetFocus;
        }

        /// <summary>
        /// Removes itself after the first call, so focus is set on the first appearance only.
        /// </summary>
        void SetFocus(object sender, EventArgs e)
        {
            search.Focus();
            Appearing -= SetFocus;
        }

        protected override bool OnBackButtonPressed()
        {
            UnsubscribeFromEvents();

            // Pops only while this page is on top, so a second back request does not pop an
            // unrelated page.
            if (((NavigationPage)Application.Current.MainPage).CurrentPage is SearchQuizUserPage)
            {
                Navigation.PopAsync(false);
            }

            // Returning true means the platform's default back handling does not run.
            return true;
        }

        void SubscribeToEvents()
        {
            MessagingCenter.Subscribe<ChallengeInvitationPopup>(this, "invitationSentFromPopup", (sender) =>
            {
                // Unsubscribes first so the callback runs at most once for this page.
                MessagingCenter.Unsubscribe<ChallengeInvitationPopup>(this, "invitationSentFromPopup");
                OnBackButtonPressed();
            });
        }

        void UnsubscribeFromEvents()
        {
            MessagingCenter.Unsubscribe<ChallengeInvitationPopup>(this, "invitationSentFromPopup");
        }

        void OnValueChanged(object sender, TextChangedEventArgs e)
        {
            QuizUsersList.EndRefresh();

            if (!NetworkHelper.HasInternetConnection())
            {
                NetworkHelper.DisplayNetworkAlert(this, NetworkStatus.NotConnected, false);
                return;
            }

            if (search.Text.Length > 3)
            {
                // Swaps in a fresh source and cancels the old one. For example, typing "abcd" at 0
                // ms and "abcde" at 200 ms cancels the first delay, so the search runs once,
                // around 700 ms.
                Interlocked.Exchange(ref cancelThread, new CancellationTokenSource()).Cancel();
                // OnlyOnRanToCompletion skips cancelled delays. The UI scheduler lets
                // PerformSearch touch controls.
                Task.Delay(TimeSpan.FromMilliseconds(SEARCH_DELAY), cancelThread.Token)
                    .ContinueWith(a =>
                    {
                        PerformSearch();
                    }, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());

            }
            else
            {
                // Three characters or fewer clears the shown results without calling the API.
                usersResult = new List<QuizUser>();
                QuizUsersList.ItemsSource = usersResult;
            }
        }

        public void PerformSearch()
        {
            usersResult = new List<QuizUser>();
            QuizUsersList.BeginRefresh();

            ApiHelper.GetSearchForQuizUsers(Settings.ChosenBusinessUnitCountry.BusinessUnitId, Settings.ChosenBusinessUnitCountry.CountryId, search.Text, (bool isSuccess, object response) =>
            {
                if (!isSuccess)
                {
                    if (response != null)
                    {
                        Utils.DisplaySomethingWentWrongDialog(this);
                    }
                    else
                    {
                        // Passes PerformSearch as the retry callback, so a retry repeats the whole
                        // search.
                        Utils.RequestUnsuccesful(response, true, this, PerformSearch, () => { }, () => PerformSearch());
                    }
                }
                else
                {
                    // Checked again because the text may have been shortened while the request
                    // ran, which would otherwise bring back results the user already cleared.
                    if (search.Text.Length > 3)
                    {
                        // Assumes a successful response is a List<QuizUser>; any other type throws
                        // here.
                        usersResult = (List<QuizUser>)response;
                        QuizUsersList.ItemsSource = usersResult;
                    }
                }
				// Runs on success and on failure, so the refresh indicator always stops.
				QuizUsersList.EndRefresh();
			});
        }

        void OnSelectedUser(object sender, SelectedItemChangedEventArgs e)
        {
            AudioHelper.Play(AudioHelper.SoundEffects.DefaultButton);

            if (e.SelectedItem != null)
            {
                ShowInvitationPopup(e.SelectedItem as QuizUser);
            }

            ((ListView)sender).SelectedItem = null;
        }

        void ShowInvitationPopup(QuizUser opponent)
        {
            ChallengeInvitationPopup invitationPopup = new ChallengeInvitationPopup(this, opponent);
            invitationPopup.Show(false);
        }

        void InviteUser(QuizUser user, bool retried = false)
        {
            ApiHelper.SendInvitation(QuizHelper.QuizGameId, user.UserId, (bool isSuccess, object response) =>
             {
                 if (!isSuccess)
                 {
                     // A failed retry or an empty response ends the flow with an error dialog and
                     // leaves the page.
                     if (retried || response == null)
                     {
                         Utils.DisplaySomethingWentWrongDialog(this);
                         Navigation.PopAsync();
                     }
                     else
                     {
                         // The retry callback passes retried=true, so a second failure takes the
                         // branch above.
                         Utils.RequestUnsuccesful(response, retried, this, () => InviteUser(user, true), InvalidCredidentials, () => InviteUser(user));
                     }
                 }
             });
        }
    }
}
