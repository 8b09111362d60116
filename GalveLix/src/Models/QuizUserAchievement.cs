/*
 * Quiz achievement with its type, points, unlock data and images, plus a method that builds a
 * localized requirement text from Type and SpecialValue. When no image URL is set, or the URL is
 * empty, both image getters return "achievementImage". For counted types, SpecialValue fills the
 * first format slot. GetChallengesStringByQuantity picks the noun form for the second slot, so one
 * value drives both the number and its wording.
 */
using GalveLix.Helpers;
using GalveLix.Resx;
using System;
using Xamarin.Forms;

namespace GalveLix.Models
{
  public class QuizUserAchievement: ObservableObject
  {
    /// <summary>
    /// The explicit numbers tie each member to a fixed integer, so values read or written as
    /// numbers stay stable if members are reordered.
    /// </summary>
    public enum QuizAchievementType
    {
      AllAchievements = 0,
      ScorePoints = 1,
      ChooseAvatar = 2,
      ReadRules = 3,
      WinChallenges = 4,
      WinChallengesStrike = 5,
      WinChallengesCorrectAnswers = 6,
      WinChallengesCorrectAnswersStrike = 7,
      ChallengesWithFriend = 8,
      WinChallengesWithBot = 9,
      FinishedChallengesWithRandomUser = 10
    }

    public int Id { get; set; }
    public string Name { get; set; }
    public QuizAchievementType Type { get; set; }
    public int Points { get; set; }
    public int? SpecialValue { get; set; }
    public DateTimeOffset? UnlockDate { get; set; }
    public bool? IsNew { get; set; }

    private string imageUnlockUrl;
    public string ImageUnlockUrl
    {
      get
      {
        // The check uses IsNullOrEmpty, so an empty string from JSON also gets the default image.
        if (string.IsNullOrEmpty(imageUnlockUrl))
        {
          return "achievementImage";
        }
        else
        {
          return imageUnlockUrl;
        }
      }

      set
      {
        SetProperty(ref imageUnlockUrl, value);
      }
    }

    private string imageLockUrl;
    public string ImageLockUrl
    {
      get
      {
        if (string.IsNullOrEmpty(imageLockUrl))
        {
          return "achievementImage";
        }
        else
        {
          return imageLockUrl;
        }
      }

      set
      {
        SetProperty(ref imageLockUrl, value);
      }
    }

    /// <summary>
    /// A type not covered by the switch returns an empty string. A null SpecialValue is formatted
    /// by string.Format as empty text, leaving a gap where the number would go.
    /// </summary>
    public string GetAchievementRequirements()
    {
      var description = "";
      switch (Type)
      {
        case QuizAchievementType.AllAchievements:
                description = AppResources.AchieveAll;
          break;
        case QuizAchievementType.ScorePoints:
                description = string.Format(AppResources.AchievePoints, SpecialValue);
          break;
        case QuizAchievementType.ChooseAvatar:
                description = AppResources.AchieveAvatar;
          break;
        case QuizAchievementType.ReadRules:
                description = AppResources.AchieveRules;
          break;
        case QuizAchievementType.WinChallenges:
                description = string.Format(AppResources.AchieveWins, SpecialValue, GetChallengesStringByQuantity());
          break;
        case QuizAchievementType.WinChallengesStrike:
                description = string.Format(AppResources.AchieveWinsStrike, SpecialValue, GetChallengesStringByQuantity());
          break;
        case QuizAchievementType.WinChallengesCorrectAnswers:
                description = string.Format(AppResources.AchieveWinsAllCorrectAnswers, SpecialValue, GetChallengesStringByQuantity());
          break;
        case QuizAchievementType.WinChallengesCorrectAnswersStrike:
                description = string.Format(AppResources.AchieveWinsAllCorrectStrike, SpecialValue, GetChallengesStringByQuantity());
          break;
        case QuizAchievementType.ChallengesWithFriend:
                // In C#, null > 1 is false. A null, 0 or 1 therefore gives the singular text
                // without a number. For example, 3 gives the plural text with 3 filled in.
                description = SpecialValue > 1 ? string.Format(AppResources.AchieveChallengeFriends, SpecialValue) 
                  : AppResources.AchieveChallengeFriend;
          break;
        case QuizAchievementType.WinChallengesWithBot:
                description = string.Format(AppResources.AchieveWinsWithBot, SpecialValue, GetChallengesStringByQuantity());
          break;
        case QuizAchievementType.FinishedChallengesWithRandomUser:
                description = string.Format(AppResources.AchievePlayRandomUser, SpecialValue, GetChallengesStringByQuantity());
          break;
      }

      return description;
    }

    /// <summary>
    /// Picks the noun form from SpecialValue. Null, 0 or 1 gives ChallengesSingular. Values from 2
    /// to 4 give ChallengesLessThanFive. 5 or more gives ChallengesEqualsOrMoreThanFive. For
    /// example, 4 takes the less-than-five form and 5 the other.
    /// </summary>
    private string GetChallengesStringByQuantity()
    {
      string result = string.Empty;
      if(SpecialValue != null && SpecialValue > 1)
      {
        result = SpecialValue > 4 ? AppResources.ChallengesEqualsOrMoreThanFive : AppResources.ChallengesLessThanFive;
      }
      else
      {
        result = AppResources.ChallengesSingular;
      }

      return result;
    }
  }
}
