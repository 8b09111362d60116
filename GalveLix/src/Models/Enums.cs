/*
 * Enums used across the models: a flag that is true, false or inherited, as BrandTheme's font
 * flags use it; the status, action and notification states of a quiz challenge; and the two avatar
 * types. DocumentType sits in its own namespace.
 */
namespace GalveLix.Models
{
  public enum BooleanOrInheritEnum
  {
    True,
    False,
    Inherit
  }

  public enum QuizChallengeStatus
  {
    Invitation,
    Accepted,
    Rejected,
    Expired,
    Finished
  }

  public enum QuizChallengeActionStatus
  {
    AnswerQuestion,
    ChooseCategory,
    Defeat,
    Draw,
    OpponentTurn,
    Win
  }

  public enum QuizChallengeNotificationStatus
  {
    Invitation,
    Accepted,
    Rejected,
    YourTurn,
    Finished
  }

  public enum QuizAvatarType
  {
    Male,
    Female
  }
}

namespace GalveLix.Models.Enums
{
  /// <summary>
  /// The converter attribute makes every DocumentType read through DocumentTypeConverter.
  /// </summary>
  [Newtonsoft.Json.JsonConverter(typeof(GalveLix.Helpers.Converters.DocumentTypeConverter))]
  public enum DocumentType
  {
    Document,
    Video
  }
}
