/*
 * Every public call builds a relative path, an optional JSON body and the type to parse into, then
 * goes through Send, which awaits Request and hands its (isSuccess, response) pair to the
 * callback. Request checks in a fixed order: that Init set a base address, that the device is
 * online, then the HTTP exchange itself. Every request shares one static HttpClient and reads the
 * user token from Settings at send time. Init must run first: until it is given a URL, every call
 * answers NotSupported and the page format strings stay null.
 */
using GalveLix.Interfaces;
using GalveLix.Models;
using GalveLix.Models.Communication.Base;
using GalveLix.Models.Communication.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace GalveLix.Helpers
{
  /// <summary>
  /// The backend's API. Every call returns at once and answers through its callback: on success
  /// with the parsed result (null for calls without one); on failure with a NetworkStatus when
  /// the request did not get through, a LocalizedExceptionResponse when the server named the
  /// reason, the HttpStatusCode otherwise, or null for anything unexpected. A call started on
  /// the UI thread answers on it.
  /// </summary>
  public static class ApiHelper
  {
    public delegate void ApiCallback(bool isSuccess, object response);

    /// <summary>
    /// Format strings of the about page ({0} business unit, {1} country, {2} language) and the
    /// help page ({0} two-letter language), on the base URL given to Init.
    /// </summary>
    public static string API_GET_ABOUT;
    public static string API_GET_HELP;

    /// <summary>
    /// The single sign-on page: {0} the address it redirects to with the code, {1} the state, {2}
    /// the user's email as a hint.
    /// </summary>
    public static string SSO_AUTHORIZE;

    /// <summary>
    /// Shared by every request; its 30-second limit surfaces as a TaskCanceledException, which
    /// Request reports as NotReachable.
    /// </summary>
    private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
    /// <summary>
    /// Null until Init receives a non-empty URL, and Request checks it before anything else.
    /// </summary>
    private static Uri baseUri;

    public static void Init(string url)
    {
      // The trailing slash matters because paths are resolved relative to this Uri: for a base
      // path ending in /v1 with no slash, "api/x" would replace v1, while with the slash it
      // becomes /v1/api/x.
      baseUri = string.IsNullOrEmpty(url) ? null : new Uri(url.EndsWith("/") ? url : url + "/");
      // With no URL these stay relative (for example "help/{0}"), since a null baseUri
      // concatenates as empty text.
      API_GET_ABOUT = baseUri + "about?businessUnitId={0}&countryId={1}&languageId={2}";
      API_GET_HELP = baseUri + "help/{0}";
      SSO_AUTHORIZE = baseUri + "sso/authorize?redirect_uri={0}&state={1}&login_hint={2}";
    }

    public static void SignIn(string email, string password, ApiCallback callback)
    {
      // Newtonsoft serializes the anonymous object with its member names as keys, here Email and
      // Password.
      Send(HttpMethod.Post, "api/account/signin", new { Email = email, Password = password }, typeof(SignInResponse), callback);
    }

    public static void SignInSSO(string code, string sessionState, string state, string redirectUri, ApiCallback callback)
    {
      Send(HttpMethod.Post, "api/account/signin-sso", new { Code = code, SessionState = sessionState, State = state, RedirectUri = redirectUri }, typeof(SignInResponse), callback);
    }

    public static void ResetPassword(string email, ApiCallback callback)
    {
      // A null resultType makes a successful answer null, whatever body the server sends.
      Send(HttpMethod.Post, "api/account/reset-password", new { Email = email }, null, callback);
    }

    public static void SignOut(string firebaseToken, ApiCallback callback)
    {
      Send(HttpMethod.Post, "api/account/signout", new { FirebaseToken = firebaseToken }, typeof(SignOutResponse), callback);
    }

    public static void GetBusinessUnits(ApiCallback callback)
    {
      Send(HttpMethod.Get, "api/businessunits", null, typeof(BusinessInformations), callback);
    }

    public static void SetDefaultBrand(BusinessUnitCountry brand, ApiCallback callback)
    {
      // The anonymous members take their names from brand's properties; brand must not be null,
      // since it is dereferenced here, before Send.
      Send(HttpMethod.Put, "api/user/brand", new { brand.BusinessUnitId, brand.CountryId }, null, callback);
    }

    public static void SetLanguage(int languageId, ApiCallback callback)
    {
      Send(HttpMethod.Put, "api/user/language", new { LanguageId = languageId }, null, callback);
    }

    public static void SendFirebaseToken(string token, ApiCallback callback)
    {
      Send(HttpMethod.Put, "api/user/device", new { Token = token }, null, callback);
    }

    public static void GetCategoriesWithDocuments(int businessUnitId, int countryId, int? languageId, ApiCallback callback)
    {
      // Language appends the parameter only when it has a value, so languageId 3 ends the query
      // with "&languageId=3", and null ends it at countryId.
      Send(HttpMethod.Get, $"api/categories?businessUnitId={businessUnitId}&countryId={countryId}{Language(languageId)}", null, typeof(CategoriesWithDocumentsResponse), callback);
    }

    public static void GetSearchForDocuments(int businessUnitId, int countryId, int? languageId, string phrase, ApiCallback callback)
    {
      // The phrase is percent-escaped, and null is sent as an empty "phrase=".
      Send(HttpMethod.Get, $"api/documents/search?businessUnitId={businessUnitId}&countryId={countryId}{Language(languageId)}&phrase={Uri.EscapeDataString(phrase ?? "")}", null, typeof(List<Document>), callback);
    }

    public static void GetUserNotifications(int days, BusinessUnitCountry brand, ApiCallback callback)
    {
      // A null brand interpolates as empty text, giving "days=7&businessUnitId=&countryId=" for
      // days 7.
      Send(HttpMethod.Get, $"api/notifications?days={days}&businessUnitId={brand?.BusinessUnitId}&countryId={brand?.CountryId}", null, typeof(List<Notification>), callback);
    }

    /// <summary>
    /// The notification, which the server marks read.
    /// </summary>
    public static void GetNotification(int id, ApiCallback callback)
    {
      Send(HttpMethod.Get, $"api/notifications/{id}", null, typeof(Notification), callback);
    }

    public static void DeleteNotification(int id, ApiCallback callback)
    {
      Send(HttpMethod.Delete, $"api/notifications/{id}", null, null, callback);
    }

    public static void GetQuizGameInfo(int businessUnitId, int countryId, ApiCallback callback)
    {
      Send(HttpMethod.Get, $"api/quiz/game?businessUnitId={businessUnitId}&countryId={countryId}", null, typeof(QuizGameInfoResponse), callback);
    }

    public static void GetSearchForQuizUsers(int businessUnitId, int countryId, string phrase, ApiCallback callback)
    {
      Send(HttpMethod.Get, $"api/quiz/users?businessUnitId={businessUnitId}&countryId={countryId}&phrase={Uri.EscapeDataString(phrase ?? "")}", null, typeof(List<QuizUser>), callback);
    }

    public static void SendInvitation(int quizGameId, string userId, ApiCallback callback)
    {
      Send(HttpMethod.Post, $"api/quiz/{quizGameId}/challenges", new { UserId = userId }, typeof(Challenge), callback);
    }

    public static void GetRandomChallenge(int quizGameId, ApiCallback callback)
    {
      // With a null body no content is attached, so the POST goes out empty.
      Send(HttpMethod.Post, $"api/quiz/{quizGameId}/challenges/random", null, typeof(Challenge), callback);
    }

    /// <summary>
    /// A challenge against the bot, or a LocalizedExceptionResponse with the message
    /// QUIZ_CHALLENGE_BOT_LIMIT once the user's bot games are used up.
    /// </summary>
    public static void GetPlayWithBotChallenge(int quizGameId, ApiCallback callback)
    {
      Send(HttpMethod.Post, $"api/quiz/{quizGameId}/challenges/bot", null, typeof(Challenge), callback);
    }

    public static void GetQuizUserAvatars(ApiCallback callback)
    {
      Send(HttpMethod.Get, "api/quiz/avatars", null, typeof(List<UserAvatar>), callback);
    }

    public static void SetQuizUserAvatar(int avatarId, int quizGameId, ApiCallback callback)
    {
      Send(HttpMethod.Put, $"api/quiz/{quizGameId}/avatar", new { AvatarId = avatarId }, null, callback);
    }

    public static void SetQuizUserNickname(string nickname, ApiCallback callback)
    {
      Send(HttpMethod.Put, "api/quiz/nickname", new { Nickname = nickname }, null, callback);
    }

    private static string Language(int? languageId)
    {
      return languageId.HasValue ? $"&languageId={languageId}" : "";
    }

    /// <summary>
    /// Being async void, Send returns to the caller at its first await. Because the await does not
    /// use ConfigureAwait(false), the callback resumes on the captured context. A null callback
    /// simply drops the result.
    /// </summary>
    private static async void Send(HttpMethod method, string path, object body, Type resultType, ApiCallback callback)
    {
      var (isSuccess, response) = await Request(method, path, body, resultType);
      callback?.Invoke(isSuccess, response);
    }

    private static async Task<(bool, object)> Request(HttpMethod method, string path, object body, Type resultType)
    {
      if (baseUri == null)
      {
        return (false, NetworkStatus.NotSupported);
      }

      // Checked before a request is built, so an offline call answers NotConnected without
      // touching the client.
      if (!NetworkHelper.HasInternetConnection())
      {
        return (false, NetworkStatus.NotConnected);
      }

      try
      {
        var request = new HttpRequestMessage(method, new Uri(baseUri, path));
        // The token is read on every call, so signing in or out affects the next request; an empty
        // token sends no Authorization header.
        var token = Settings.UserToken;
        if (!string.IsNullOrEmpty(token))
        {
          request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
        }
        if (body != null)
        {
          request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        string text;
        HttpStatusCode status;
        // The response is disposed when the block ends, so the text and status are copied out
        // first for the failure path below.
        using (var answer = await client.SendAsync(request))
        {
          // The body is read before the status is checked, so an error body is still available for
          // ReadMessage.
          text = await answer.Content.ReadAsStringAsync();
          status = answer.StatusCode;
          if (answer.IsSuccessStatusCode)
          {
            // A 2xx answer with an empty or whitespace body yields success with null. Malformed
            // JSON throws and ends in the general catch as (false, null).
            return (true, resultType == null || string.IsNullOrWhiteSpace(text) ? null : JsonConvert.DeserializeObject(text, resultType));
          }
        }

        var message = ReadMessage(text);
        // A 400 answer with the body {"Message":"X"} becomes a LocalizedExceptionResponse with the
        // message X; a 500 answer with an HTML body has no message, so the boxed HttpStatusCode
        // goes back instead.
        return (false, !string.IsNullOrEmpty(message) ? new LocalizedExceptionResponse { Message = message } : (object)status);
      }
      catch (HttpRequestException)
      {
        // The request did not reach the server or get an answer.
        return (false, NetworkStatus.NotReachable);
      }
      catch (TaskCanceledException)
      {
        // This is raised when the client's 30-second timeout runs out.
        return (false, NetworkStatus.NotReachable);
      }
      catch (Exception)
      {
        return (false, null);
      }
    }

    /// <summary>
    /// Only a top-level JSON object with a Message property yields text. Empty text, arrays,
    /// primitives or non-JSON bodies all return null, because parse errors are caught here.
    /// </summary>
    private static string ReadMessage(string text)
    {
      try
      {
        return (JToken.Parse(text) as JObject)?.Value<string>("Message");
      }
      catch (JsonException)
      {
        return null;
      }
    }
  }
}
