/*
 * The quiz lobby shows the current user's nickname, avatar, position and points, a list of
 * challenges, and three buttons that start a game against a random opponent, a chosen opponent or
 * a bot. All displayed data is read from QuizHelper's shared state. The constructor fills the user
 * info and bot badge from whatever that state already holds. InitComponents must then be called
 * with the hosting page, because the list, popups, alerts and bot navigation all use that page.
 * RefreshView reloads game info from the server, rebuilds QuizHelper, and redraws the labels,
 * badge and list on the main thread.
 */
using System;
using System.Collections.Generic;
using GalveLix.Helpers;
using GalveLix.Helpers.Controls;
using GalveLix.Models;
using GalveLix.Models.Communication.Base;
using GalveLix.Resx;
using GalveLix.Screens.Base;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace GalveLix.Screens.Quizwanie
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LobbyView : ContentView
    {
        /// <summary>
        /// Hosting page, assigned only in InitComponents; until then the popups, alerts and bot
        /// navigation that dereference it would hit a null reference.
        /// </summary>
        private Page parent;

        public LobbyView()
        {
            InitCommon();
        }

        private void InitCommon()
        {
            InitializeComponent();
            userName.Lines = 2;
            SetUserInfo();
            SetAvailableChallengesWithBotCount();
        }

        public void InitComponents(Page parent)
        {
            this.parent = parent;
            List<Challenge> list = QuizHelper.GetSortedChallenges();
            // Height is rows times row height plus a fixed 64, so three challenges at a RowHeight
            // of 60 request 244. Unlike RefreshChallengesList, this path does not check the list
            // for null.
            challengesList.HeightRequest = list.Count * challengesList.RowHeight + 64;
            challengesList.Init(parent as ContentPage, list);
            InitButtons();
        }

        private void InitButtons()
        {
            randomGameBtn.SetAction(OnPlayRandomTapped);
            randomGameBtn.SetDescription(AppResources.RandomOpponent);
            randomGameBtn.SetImage("kostki");

            findGameBtn.SetAction(OnChallengeTapped);
            findGameBtn.SetDescription(AppResources.ChosenOpponent);
            findGameBtn.SetImage("lupa");

            botGameBtn.SetAction(OnPlayBotTapped);
            botGameBtn.SetDescription(AppResources.BotOpponent);
            botGameBtn.SetImage("robot");
        }

        private void OnChallengeTapped()
        {
            AudioHelper.Play(AudioHelper.SoundEffects.DefaultButton);
            Navigation.PushAsync(new SearchQuizUserPage(), false);
        }

        private void OnPlayRandomTapped()
        {
            AudioHelper.Play(AudioHelper.SoundEffects.DefaultButton);
            new QuizFindChallengePopup(parent).Show(false);
        }

        private void OnPlayBotTapped()
        {
            AudioHelper.Play(AudioHelper.SoundEffects.DefaultButton);
            // A missing count means the limit is unknown, so the request is sent and the server
            // decides. A count of zero or less shows the limit popup without any request.
            if (!QuizHelper.AvailableChallangesWithBotCount.HasValue || QuizHelper.AvailableChallangesWithBotCount.Value > 0)
            {
                PlayWithBot();
            }
            else
            {
                Device.BeginInvokeOnMainThread(delegate
                {
                    new QuizChallengeWithBotLimitPopup(parent).Show(false);
                });
            }
        }

        private void SetUserInfo()
        {
            if (QuizHelper.User != null)
            {
                userName.Text = QuizHelper.User.Nickname;
                userAvatar.Source = QuizHelper.User.AvatarUrl;
                userRanking.Text = $"{AppResources.Position} {QuizHelper.User.Position}";
                userPoints.Text = $"({QuizHelper.User.Points} {AppResources.Points})";
            }
        }

        private void RefreshChallengesList()
        {
            List<Challenge> sortedChallenges = QuizHelper.GetSortedChallenges();
            if (sortedChallenges != null)
            {
                challengesList.HeightRequest = sortedChallenges.Count * challengesList.RowHeight + 64;
                challengesList.SetDataset(sortedChallenges);
            }
        }

        public void RefreshView()
        {
            RefreshGame();
        }

        /// <summary>
        /// Declared async void, so the caller in RefreshGame does not wait for it. It waits for the
        /// alert to be closed and only then pops the current page.
        /// </summary>
        private async void DisplayNoActiveGameInfo()
        {
            await parent.DisplayAlert(AppResources.Information, AppResources.GameNotAvailableInfo, AppResources.Close);
            await Navigation.PopAsync(false);
        }

        private void SetAvailableChallengesWithBotCount()
        {
            // With no value the badge is left as it was, so an earlier count stays visible.
            if (QuizHelper.AvailableChallangesWithBotCount.HasValue)
            {
                botGameBtn.SetBadgeText(QuizHelper.AvailableChallangesWithBotCount.Value.ToString());
            }
        }

        /// <summary>
        /// The retried flag is true only on the retry started from RequestUnsuccesful's first
        /// callback. A failure with that flag set ends in the generic error dialog instead of
        /// another retry.
        /// </summary>
        private void RefreshGame(bool retried = false)
        {
            if (challengesList != null)
            {
                challengesList.IsRefreshing = true;
                ApiHelper.GetQuizGameInfo(Settings.ChosenBusinessUnitCountry.BusinessUnitId, Settings.ChosenBusinessUnitCountry.CountryId, delegate (bool isSuccess, object response)
                {
                    // Checked again inside the callback before the list is touched, because the
                    // callback runs after the request completes.
                    if (challengesList != null)
                    {
                        challengesList.IsRefreshing = false;
                        if (isSuccess)
                        {
                            QuizGameInfoResponse quizGameInfoResponse = response as QuizGameInfoResponse;
                            if (quizGameInfoResponse != null)
                            {
                                // Replaces QuizHelper's shared state; SetUserInfo, the badge and
                                // RefreshChallengesList read the rebuilt values below.
                                QuizHelper.Instance.RebuildHelper(quizGameInfoResponse);
                                if (!QuizHelper.IsActiveGame)
                                {
                                    // When the rebuilt state has no active game, the view is not
                                    // redrawn; the user is told and the page is popped.
                                    DisplayNoActiveGameInfo();
                                    return;
                                }
                                Device.BeginInvokeOnMainThread(delegate
                                {
                                    SetUserInfo();
                                    SetAvailableChallengesWithBotCount();
                                    RefreshChallengesList();
                                });
                                return;
                            }
                        }
                        // Reached when the request failed or the response was not a
                        // QuizGameInfoResponse. A null response or a second failure shows the
                        // generic dialog; otherwise RequestUnsuccesful is given three callbacks:
                        // retry with retried set, do nothing, or restart with retried cleared.
                        if (retried || response == null)
                        {
                            Utils.DisplaySomethingWentWrongDialog(parent);
                        }
                        else
                        {
                            Utils.RequestUnsuccesful(response, retried, parent, delegate
                            {
                                RefreshGame(retried: true);
                            }, delegate
                            {
                            }, delegate
                            {
                                RefreshGame();
                            });
                        }
                    }
                });
            }
        }

        private void PlayWithBot(bool retried = false)
        {
            ApiHelper.GetPlayWithBotChallenge(QuizHelper.QuizGameId, delegate (bool isSuccess, object response)
            {
                if (isSuccess)
                {
                    // A successful call whose response is not a Challenge falls through to the
                    // error handling below.
                    var challenge = response as Challenge;
                    if (challenge != null)
                    {
                        Device.BeginInvokeOnMainThread(async delegate
                        {
                            await parent.Navigation.PushAsync(new ChallengePage(challenge), animated: false);
                        });
                        return;
                    }
                }
                LocalizedExceptionResponse localizedExceptionResponse = response as LocalizedExceptionResponse;
                // This server message code shows the same limit popup that OnPlayBotTapped shows
                // when the local count is zero.
                if (localizedExceptionResponse != null && localizedExceptionResponse.Message.Equals("QUIZ_CHALLENGE_BOT_LIMIT"))
                {
                    Device.BeginInvokeOnMainThread(delegate
                    {
                        new QuizChallengeWithBotLimitPopup(parent).Show(false);
                    });
                }
                else if (retried || response == null)
                {
                    Utils.DisplaySomethingWentWrongDialog(parent);
                }
                else
                {
                    // Same retry pattern as RefreshGame: the first callback retries once with
                    // retried set, the second does nothing, and the third restarts with a fresh
                    // retry allowance.
                    Utils.RequestUnsuccesful(response, retried, parent, delegate
                    {
                        PlayWithBot(retried: true);
                    }, delegate
                    {
                    }, delegate
                    {
                        PlayWithBot();
                    });
                }
            });
        }
    }
}
