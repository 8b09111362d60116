using GalveLix.Models;
using Plugin.FirebasePushNotification;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GalveLix.Helpers
{
  /// <summary>
  /// Joins the push service to the app: a message that arrives sends "NewNotificationArrived", a
  /// message the user opens sends "OpenNotification" with its NotificationId or
  /// "OpenQuizChallengeNotification" with its QuizChallengeData, and the device's push token goes
  /// to the backend whenever it changes.
  /// </summary>
  public class NotificationHelper
  {
    private static NotificationHelper instance;

    private readonly App app;

    private NotificationHelper(App app)
    {
      this.app = app;
      CrossFirebasePushNotification.Current.OnTokenRefresh += (source, e) => SendCurrentFirebaseToken();
      CrossFirebasePushNotification.Current.OnNotificationReceived += (source, e) =>
        Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(this.app, "NewNotificationArrived"));
      CrossFirebasePushNotification.Current.OnNotificationOpened += (source, e) => Device.BeginInvokeOnMainThread(() => Opened(e.Data));
    }

    public static NotificationHelper Instance(Application application)
    {
      if (instance == null || instance.app != application)
      {
        instance = new NotificationHelper((App)application);
      }

      return instance;
    }

    /// <summary>
    /// Sends the device's push token to the backend for the signed-in user.
    /// </summary>
    public static void SendCurrentFirebaseToken()
    {
      var token = CrossFirebasePushNotification.Current.Token;
      if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(Settings.UserToken))
      {
        ApiHelper.SendFirebaseToken(token, (isSuccess, response) => { });
      }
    }

    private void Opened(IDictionary<string, object> data)
    {
      if (data.TryGetValue(nameof(QuizChallengeData.QuizChallengeId), out var challengeId))
      {
        data.TryGetValue(nameof(QuizChallengeData.Status), out var status);
        MessagingCenter.Send(app, "OpenQuizChallengeNotification", new QuizChallengeData
        {
          QuizChallengeId = Convert.ToInt32(challengeId),
          BusinessUnitId = Convert.ToInt32(data[nameof(QuizChallengeData.BusinessUnitId)]),
          CountryId = Convert.ToInt32(data[nameof(QuizChallengeData.CountryId)]),
          Status = status == null ? QuizChallengeNotificationStatus.Invitation : (QuizChallengeNotificationStatus)Enum.Parse(typeof(QuizChallengeNotificationStatus), status.ToString())
        });
      }
      else if (data.TryGetValue("NotificationId", out var notificationId))
      {
        MessagingCenter.Send(app, "OpenNotification", Convert.ToInt32(notificationId));
      }
    }
  }
}
