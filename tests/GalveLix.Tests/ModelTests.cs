/*
 * Checks how model classes turn server data into display values. Challenge status texts follow the
 * status, the action status and who sent the invitation. Achievement requirement texts pick a noun
 * form by count. Category, Document and Notification objects are read from JSON with their flags,
 * colours, sizes, enums and read marks. InCulture runs a delegate under a named culture and
 * restores the previous one, and the start tests use it as well. The category test sets the brand
 * theme first, because an Inherit flag on a category takes its value from the brand.
 */
using GalveLix.Helpers;
using GalveLix.Models;
using GalveLix.Models.Enums;
using GalveLix.Resx;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using Xunit;

namespace GalveLix.Tests
{
  public class ModelTests
  {
    [Theory]
    [InlineData(QuizChallengeStatus.Accepted, QuizChallengeActionStatus.AnswerQuestion, "ChallengeYourTurn")]
    [InlineData(QuizChallengeStatus.Accepted, QuizChallengeActionStatus.OpponentTurn, "ChallengeOpponentTurn")]
    [InlineData(QuizChallengeStatus.Accepted, null, "ChallengeAccepted")]
    [InlineData(QuizChallengeStatus.Finished, QuizChallengeActionStatus.Win, "Win")]
    [InlineData(QuizChallengeStatus.Finished, QuizChallengeActionStatus.Defeat, "Defeat")]
    [InlineData(QuizChallengeStatus.Expired, null, "ChallengeExpired")]
    [InlineData(QuizChallengeStatus.Rejected, null, "ChallengeRejected")]
    public void ChallengeStatusInfoFollowsStatusAndActionStatus(QuizChallengeStatus status, QuizChallengeActionStatus? action, string key)
    {
      // Each expected text is looked up from the resources by key, so the comparison holds in
      // whatever UI language the tests run.
      var challenge = new Challenge { Status = status, ActionStatus = action, OpponentUser = new QuizUser { UserId = "u2" } };

      Assert.Equal(AppResources.ResourceManager.GetString(key), challenge.StatusInfo);
    }

    [Fact]
    public void InvitationStatusTellsWhoInvited()
    {
      // The inviter id matches the opponent's id in the first challenge, so the user is asked to
      // respond. In the second it is u1, so the user is shown as the sender.
      var fromOpponent = new Challenge { Status = QuizChallengeStatus.Invitation, OpponentUser = new QuizUser { UserId = "u2" }, InvitedByQuizUserId = "u2" };
      var fromUser = new Challenge { Status = QuizChallengeStatus.Invitation, OpponentUser = new QuizUser { UserId = "u2" }, InvitedByQuizUserId = "u1" };

      Assert.Equal(AppResources.ChallengeRespondInvitation, fromOpponent.StatusInfo);
      Assert.Equal(AppResources.ChallengeSentInvitation, fromUser.StatusInfo);
    }

    [Fact]
    public void AchievementRequirementsNameTheTargetAndTheNounForm()
    {
      // Local builder for an achievement with only the type and target value set, keeping each
      // assertion to one line.
      QuizUserAchievement Achievement(QuizUserAchievement.QuizAchievementType type, int? value) =>
        new QuizUserAchievement { Type = type, SpecialValue = value };

      Assert.Equal(string.Format(AppResources.AchievePoints, 500), Achievement(QuizUserAchievement.QuizAchievementType.ScorePoints, 500).GetAchievementRequirements());
      // The noun form depends on the count: 1 takes the singular, 3 takes the less-than-five form,
      // and 7 on the next line takes the five-or-more form.
      Assert.Equal(string.Format(AppResources.AchieveWins, 1, AppResources.ChallengesSingular), Achievement(QuizUserAchievement.QuizAchievementType.WinChallenges, 1).GetAchievementRequirements());
      Assert.Equal(string.Format(AppResources.AchieveWins, 3, AppResources.ChallengesLessThanFive), Achievement(QuizUserAchievement.QuizAchievementType.WinChallenges, 3).GetAchievementRequirements());
      Assert.Equal(string.Format(AppResources.AchieveWinsStrike, 7, AppResources.ChallengesEqualsOrMoreThanFive), Achievement(QuizUserAchievement.QuizAchievementType.WinChallengesStrike, 7).GetAchievementRequirements());
      // With a value of 1, challenging friends uses a fixed text without a number. With 3, it uses
      // the formatted text.
      Assert.Equal(AppResources.AchieveChallengeFriend, Achievement(QuizUserAchievement.QuizAchievementType.ChallengesWithFriend, 1).GetAchievementRequirements());
      Assert.Equal(string.Format(AppResources.AchieveChallengeFriends, 3), Achievement(QuizUserAchievement.QuizAchievementType.ChallengesWithFriend, 3).GetAchievementRequirements());
    }

    [Fact]
    public void CategoryFromJsonResolvesFlagsColoursAndSizes()
    {
      // The brand's CategoryFontBold True is what the category's "Inherit" bold resolves to below.
      ThemeHelper.SetChosenBrand(new BusinessUnitCountry { Theme = new BrandTheme { CategoryFontBold = BooleanOrInheritEnum.True } });

      var category = JsonConvert.DeserializeObject<Category>(@"{
        ""Id"": 7, ""Name"": ""Burgers"", ""FontBold"": ""Inherit"", ""FontItalic"": ""True"", ""FontUnderline"": ""False"",
        ""DocumentBackgroundColor"": ""#FF0000FF, #0000FFFF"", ""VideoBackgroundColor"": ""#00FF0080"",
        ""DocumentFontSize"": ""14"", ""IntroFontColor"": ""#10203040"", ""Categories"": [ { ""Id"": 8, ""Name"": ""Sides"" } ] }");

      // FontBold "Inherit" takes the brand's true, while the "True" and "False" strings map
      // directly.
      Assert.True(category.IsFontBold);
      Assert.True(category.IsFontItalic);
      Assert.False(category.IsFontUnderline);
      // Two comma-separated document colours become an ARGB array, so #FF0000FF reads as
      // #FFFF0000. The single document colour is then Transparent.
      Assert.Equal(new[] { Color.FromHex("#FFFF0000"), Color.FromHex("#FF0000FF") }, category.DocumentDefaultBackgroundColors);
      Assert.Equal(Color.Transparent, category.DocumentDefaultBackgroundColor);
      // The video background holds one colour, so there is no array and the single colour is set:
      // #00FF0080 becomes #8000FF00.
      Assert.Null(category.VideoDefaultBackgroundColors);
      Assert.Equal(Color.FromHex("#8000FF00"), category.VideoDefaultBackgroundColor);
      Assert.Equal(Color.FromHex("#40102030"), category.IntroFontColorHex);
      // Sizes arrive as strings, and "14" becomes the number 14.
      Assert.Equal(14, category.DocumentDefaultFontSize);
      // A nested category prints as its Name.
      Assert.Equal("Sides", category.Categories[0].ToString());

      // The server writes sizes with a dot, also to a phone whose culture writes a comma.
      var sized = InCulture("pl-PL", () => JsonConvert.DeserializeObject<Category>(@"{ ""DocumentFontSize"": ""14.5"", ""VideoFontSize"": ""16.5"" }"));
      Assert.Equal(14.5, sized.DocumentDefaultFontSize);
      Assert.Equal(16.5, sized.VideoDefaultFontSize);
    }

    /// <summary>
    /// Swaps CultureInfo.CurrentCulture for the named culture, runs the delegate and returns its
    /// result. The finally block restores the previous culture even if the delegate throws, so
    /// later code on the same thread keeps its culture.
    /// </summary>
    internal static T InCulture<T>(string name, System.Func<T> action)
    {
      var current = CultureInfo.CurrentCulture;
      CultureInfo.CurrentCulture = new CultureInfo(name);
      try
      {
        return action();
      }
      finally
      {
        CultureInfo.CurrentCulture = current;
      }
    }

    [Fact]
    public void DocumentTypeFromJsonKnowsVideosAndFallsBackToDocument()
    {
      // An unknown type string ("Podcast") and a missing Type both fall back to
      // DocumentType.Document.
      var documents = JsonConvert.DeserializeObject<List<Document>>(@"[ { ""Id"": 1, ""Type"": ""Video"" }, { ""Id"": 2, ""Type"": ""Podcast"" }, { ""Id"": 3 } ]");

      Assert.Equal(DocumentType.Video, documents[0].GetDocumentType());
      Assert.Equal(DocumentType.Document, documents[1].GetDocumentType());
      Assert.Equal(DocumentType.Document, documents[2].GetDocumentType());
    }

    [Fact]
    public void NotificationFromJsonReadsPriorityAndReadMark()
    {
      // Priority strings map as follows: empty gives Normal, an unrecognised value gives
      // Undefined, and "High" gives High. A null ReadOn reads as unread with opacity 1.0, and any
      // date reads as read with opacity 0.55.
      var notifications = JsonConvert.DeserializeObject<List<Notification>>(@"[
        { ""Id"": 1, ""Priority"": """", ""ReadOn"": null },
        { ""Id"": 2, ""Priority"": ""Urgent"", ""ReadOn"": ""2026-12-01T10:00:00Z"" },
        { ""Id"": 3, ""Priority"": ""High"", ""Provider"": ""Firebase"" } ]");

      Assert.Equal(Notification.NotificationPriority.Normal, notifications[0].Priority);
      Assert.False(notifications[0].ReadOn);
      Assert.Equal(1.0, notifications[0].Opacity);
      Assert.Equal(Notification.NotificationPriority.Undefined, notifications[1].Priority);
      Assert.True(notifications[1].ReadOn);
      Assert.Equal(0.55, notifications[1].Opacity);
      Assert.Equal(Notification.NotificationPriority.High, notifications[2].Priority);
      Assert.Equal(Notification.NotificationProvider.Firebase, notifications[2].Provider);

      // Written back as 0 and 1, the read mark keeps its value.
      var again = JsonConvert.DeserializeObject<List<Notification>>(JsonConvert.SerializeObject(notifications));
      Assert.False(again[0].ReadOn);
      Assert.True(again[1].ReadOn);
    }

    [Fact]
    public void DefaultCategoriesAreTheSameForTheSameBrand()
    {
      // Two default categories are equal when their brand ids match, whatever category they hold.
      // Swapped ids (1, 2 against 2, 1) are not equal, and a null category is accepted.
      var comparer = new DefaultCategory.EqualityComparer();
      var brand = new BusinessUnitCountry { BusinessUnitId = 1, CountryId = 2 };

      Assert.True(comparer.Equals(new DefaultCategory(brand, new Category { Id = 1 }), new DefaultCategory(brand, new Category { Id = 2 })));
      Assert.False(comparer.Equals(new DefaultCategory(brand, null), new DefaultCategory { BusinessUnitId = 2, CountryId = 1 }));
    }
  }
}
