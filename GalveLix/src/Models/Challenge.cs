/*
 * Describes a quiz challenge against OpponentUser, with its rounds, turn and invitation ids, and
 * turns Status plus ActionStatus into a localized status text. StatusInfo is recomputed on every
 * read. Nothing in this class raises a change notification for it when Status or ActionStatus
 * changes.
 */
using GalveLix.Helpers;
using GalveLix.Resx;
using System;
using System.Collections.Generic;

namespace GalveLix.Models
{
  public class Challenge : ObservableObject
  {
    public int Id { get; set; }

    public QuizUser OpponentUser { get; set; }

    public string CurrentTurnQuizUserId { get; set; }

    public string InvitedByQuizUserId { get; set; }

    public int CurrentRound { get; set; }

    public List<Round> Rounds { get; set; }

    public QuizChallengeStatus Status { get; set; }

    public QuizChallengeActionStatus? ActionStatus { get; set; }

    public string StatusInfo
    {
      get
      {
        return GetQuizChallengeStatusDescription();
      }
    }

    /// <summary>
    /// Accepted and Finished both use the action-based text. Invitation compares the opponent's
    /// UserId with InvitedByQuizUserId: a match gives the respond text, and anything else gives the
    /// sent text. That case throws if OpponentUser or its UserId is null. Any status not listed
    /// returns an empty string.
    /// </summary>
    private string GetQuizChallengeStatusDescription()
    {
      var statusDescription = string.Empty;
      switch (Status)
      {
        case QuizChallengeStatus.Accepted:
        case QuizChallengeStatus.Finished:
            statusDescription = GetQuizChallengeStatusCallToActionDescription();
          break;
        case QuizChallengeStatus.Invitation:
            statusDescription = OpponentUser.UserId.Equals(InvitedByQuizUserId) ? AppResources.ChallengeRespondInvitation : AppResources.ChallengeSentInvitation;
          break;
        case QuizChallengeStatus.Expired:
            statusDescription = AppResources.ChallengeExpired;
          break;
        case QuizChallengeStatus.Rejected:
            statusDescription = AppResources.ChallengeRejected;
          break;
      }

      return statusDescription;
    }

    /// <summary>
    /// A null ActionStatus, or a value not listed in the switch, gives ChallengeAccepted. For
    /// example, Finished with ActionStatus Win shows the Win text.
    /// </summary>
    private string GetQuizChallengeStatusCallToActionDescription()
    {
      var statusDescription = string.Empty;
      if (ActionStatus != null)
      {
        switch (ActionStatus.Value)
        {
          case QuizChallengeActionStatus.AnswerQuestion:
                statusDescription = AppResources.ChallengeYourTurn;
            break;
          case QuizChallengeActionStatus.ChooseCategory:
                statusDescription = AppResources.ChallengeChooseCategory;
            break;
          case QuizChallengeActionStatus.Defeat:
                statusDescription = AppResources.Defeat;
            break;
          case QuizChallengeActionStatus.Draw:
                statusDescription = AppResources.Draw;
            break;
          case QuizChallengeActionStatus.OpponentTurn:
                statusDescription = AppResources.ChallengeOpponentTurn;
            break;
          case QuizChallengeActionStatus.Win:
                statusDescription = AppResources.Win;
            break;
          default:
                statusDescription = AppResources.ChallengeAccepted;
            break;
        }
      }
      else
      {
            statusDescription = AppResources.ChallengeAccepted;
      }

      return statusDescription;
    }
  }
}
