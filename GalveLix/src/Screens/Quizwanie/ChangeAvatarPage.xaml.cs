/*
 * Lets the player pick a quiz avatar from the server's list and save it. The constructor builds
 * the view and starts the avatar request. When the list arrives it is split into male and female
 * arrays, and the user's saved avatar is preselected. The arrows and type icons change the shared
 * selectedIndex and selectedType, and SetAvatar turns them into selectedAvatar. Confirm sends that
 * avatar to the server and updates QuizHelper.User only once the server accepts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalveLix.Helpers;
using GalveLix.Models;
using GalveLix.Resx;
using GalveLix.Screens.Base;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Utils = GalveLix.Helpers.Utils;

namespace GalveLix.Screens.Quizwanie
{
  [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class ChangeAvatarPage : BaseContentPage
    {
        /// <summary>
        /// One index serves both types, so switching type keeps it and SetAvatar wraps it only if
        /// it is out of range for the new array.
        /// </summary>
        int selectedIndex;
        QuizAvatarType selectedType;
        UserAvatar selectedAvatar;

        /// <summary>
        /// These stay null until the avatar request succeeds, so SetAvatar leaves the selection
        /// unchanged before then.
        /// </summary>
        UserAvatar[] femaleAvatars, maleAvatars;

        public ChangeAvatarPage ()
        {
            InitCommon ();
            navBar.SetSettingsBtnVisibility (false);
        }

        protected override bool OnBackButtonPressed ()
        {
            // Pops only when this page is on top of the navigation stack, so a second back press
            // or cancel cannot pop the page beneath it. Returning true always stops the platform's
            // own back handling.
            if (((NavigationPage) Application.Current.MainPage).CurrentPage is ChangeAvatarPage)
                Navigation.PopAsync (false);
            return true;
        }

        void InitCommon ()
        {
            InitializeComponent ();
            titleLabel.Text = AppResources.ChangeAvatar.ToUpper ();
            confirmBtn.ButtonText = AppResources.Change.ToUpper ();
            // Stays disabled until GetQuizAvatars succeeds, so confirm cannot run before there is
            // an avatar list to choose from.
            confirmBtn.SetBtnEnabled (false);
            GetQuizAvatars (false);
        }

        #region Event handler

        void OnArrowPrevTapped (object sender, EventArgs args)
        {
            AudioHelper.Play (AudioHelper.SoundEffects.DefaultButton);
            selectedIndex--;
            SetAvatar ();
        }

        void OnArrowNextTapped (object sender, EventArgs args)
        {
            AudioHelper.Play (AudioHelper.SoundEffects.DefaultButton);
            selectedIndex++;
            SetAvatar ();
        }

        void OnTypeMaleTapped (object sender, EventArgs args)
        {
            AudioHelper.Play (AudioHelper.SoundEffects.DefaultButton);
            SelectAvatarType (QuizAvatarType.Male);
        }

        void OnTypeFemaleTapped (object sender, EventArgs args)
        {
            AudioHelper.Play (AudioHelper.SoundEffects.DefaultButton);
            SelectAvatarType (QuizAvatarType.Female);
        }

        void SelectAvatarType (QuizAvatarType type)
        {
      // The chosen type's icon is shown in yellow and the other in pink.
      typeFemale.Source = type == QuizAvatarType.Female ? "female_yellow" : "female_pink";
      typeMale.Source = type == QuizAvatarType.Male ? "male_yellow" : "male_pink";
            selectedType = type;
            SetAvatar ();
        }

        void OnConfirmTapped (object sender, EventArgs args)
        {
            AudioHelper.Play (AudioHelper.SoundEffects.ConfirmButton);
            Device.BeginInvokeOnMainThread (() => {
                Utils.PreventDoubleClick ((View) sender);
                SetQuizUserAvatar ();
            });
        }

        void OnCancelTapped (object sender, EventArgs args)
        {
            AudioHelper.Play (AudioHelper.SoundEffects.DefaultButton);
            Device.BeginInvokeOnMainThread (() => {
                Utils.PreventDoubleClick ((View) sender);
                OnBackButtonPressed ();
            });
        }

        #endregion

        #region Avatar setter

        /// <summary>
        /// The index wraps around the array for the current type. For example, with 3 female
        /// avatars, index 3 becomes 0 and index -1 becomes 2. A male selection with no male array
        /// falls through to the female branch.
        /// </summary>
        void SetAvatar ()
        {
            if (selectedType == QuizAvatarType.Male && maleAvatars != null) {
                if (selectedIndex >= maleAvatars.Length)
                    selectedIndex = 0;
                else if (selectedIndex < 0)
                    selectedIndex = maleAvatars.Length - 1;
                selectedAvatar = maleAvatars [selectedIndex];
            }
            else if (femaleAvatars != null) {
                if (selectedIndex >= femaleAvatars.Length)
                    selectedIndex = 0;
                else if (selectedIndex < 0)
                    selectedIndex = femaleAvatars.Length - 1;
                selectedAvatar = femaleAvatars [selectedIndex];
            }
            UpdateView ();
        }

        void UpdateView ()
        {
            if (selectedAvatar != null)
          currentAvatar.Source = selectedAvatar.ImageUrl;
        }

        #endregion

        #region API Call customization

        void GetQuizAvatars (bool retried = false)
        {
            ApiHelper.GetQuizUserAvatars ((isSuccess, response) => {
                if (isSuccess) {
                    // maleAvatars and femaleAvatars keep the same objects as this list, so IndexOf
                    // below finds the saved avatar by reference.
                    var avatars = response as List<UserAvatar>;
                    maleAvatars = avatars.Where (a => a.Type == QuizAvatarType.Male).ToArray ();
                    femaleAvatars = avatars.Where (a => a.Type == QuizAvatarType.Female).ToArray ();

                    // A saved avatar that the server no longer lists starts from the first male one.
                    if (avatars.Any (a => QuizHelper.User.AvatarId == a.Id)) {
                        selectedAvatar = avatars.First (a => QuizHelper.User.AvatarId == a.Id);
                        // Sets the index before SelectAvatarType, because SelectAvatarType calls
                        // SetAvatar, which reads the avatar back from this index.
                        selectedIndex = (selectedAvatar.Type == QuizAvatarType.Male ? maleAvatars.ToList ().IndexOf (selectedAvatar) : femaleAvatars.ToList ().IndexOf (selectedAvatar));
                        
                        SelectAvatarType (selectedAvatar.Type);
                        
                        UpdateView ();
                    }
                    else
                        SelectAvatarType (QuizAvatarType.Male);

                    confirmBtn.SetBtnEnabled (true);
                }
                else {
                    // A second failure, or a failure with no response, ends in the generic error
                    // dialog. Otherwise Utils.RequestUnsuccesful receives a callback that retries
                    // once with retried set, the InvalidCredidentials handler, and a callback that
                    // starts over without the flag.
                    if (retried || response == null)
                        Utils.DisplaySomethingWentWrongDialog (this);
                    else
                        Utils.RequestUnsuccesful (response, retried, this,
                            () => GetQuizAvatars (true),
                            InvalidCredidentials,
                            delegate { GetQuizAvatars (); });
                }
            });
        }

        void SetQuizUserAvatar (bool retried = false)
        {
            ApiHelper.SetQuizUserAvatar (selectedAvatar.Id, QuizHelper.QuizGameId, (isSuccess, response) => {
                if (isSuccess) {
                    // The local user is changed only after the server confirms, so QuizHelper.User
                    // keeps the old avatar if the request fails.
                    QuizHelper.User.AvatarId = selectedAvatar.Id;
                    QuizHelper.User.AvatarUrl = selectedAvatar.ImageUrl;
                    Navigation.PopAsync (false);
                }
                else {
                    if (retried || response == null)
                        Utils.DisplaySomethingWentWrongDialog (this);
                    else
                        Utils.RequestUnsuccesful (response, retried, this,
                            () => SetQuizUserAvatar (true),
                            InvalidCredidentials,
                            delegate { SetQuizUserAvatar (); });
                }
            });
        }

        #endregion
    }
}
