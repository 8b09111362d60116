using GalveLix.Models.Communication.Responses;
using System;
using Xamarin.Forms;

namespace GalveLix.Helpers
{
  /// <summary>
  /// Renews a session the server no longer accepts.
  /// </summary>
  public static class SessionHelper
  {
    /// <summary>
    /// Signs in again with the stored email and password. A new token is stored and onSuccess
    /// runs; without stored credentials (a single sign-on user has none) or when the server
    /// refuses them, onFailure runs. Both run on the UI thread.
    /// </summary>
    public static void AttemptLogin(Page page, Action onSuccess, Action onFailure)
    {
      if (string.IsNullOrEmpty(Settings.UserEmail) || string.IsNullOrEmpty(Settings.UserPassword))
      {
        Device.BeginInvokeOnMainThread(() => onFailure?.Invoke());
        return;
      }

      ApiHelper.SignIn(Settings.UserEmail, Settings.UserPassword, (isSuccess, response) =>
      {
        var signIn = response as SignInResponse;
        if (isSuccess && signIn != null)
        {
          Settings.UserToken = signIn.Token;
          Device.BeginInvokeOnMainThread(() => onSuccess?.Invoke());
        }
        else
        {
          Device.BeginInvokeOnMainThread(() => onFailure?.Invoke());
        }
      });
    }
  }
}
