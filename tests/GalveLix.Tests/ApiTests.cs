/*
 * Runs ApiHelper's callback-based calls against a local backend server, started on a free loopback
 * port for each test, and checks both the results and the shape of the failures. InitializeAsync
 * starts the server and points the static ApiHelper at it, and DisposeAsync stops it and disposes
 * the temporary folder. Call turns each callback into an awaitable pair of success flag and
 * response object. Signed-in tests store the token in Settings.UserToken before calling further.
 * On failure the response is an HttpStatusCode, a NetworkStatus or a LocalizedExceptionResponse
 * instead of a typed result.
 */
using GalveLix.Helpers;
using GalveLix.Helpers.EndpointResolver;
using GalveLix.Interfaces;
using GalveLix.Models;
using GalveLix.Models.Communication.Base;
using GalveLix.Models.Communication.Responses;
using GalveLix.Models.Enums;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace GalveLix.Tests
{
  /// <summary>
  /// ApiHelper against the backend stand-in, started for each test with fresh data.
  /// </summary>
  public class ApiTests : IAsyncLifetime
  {
    /// <summary>
    /// xUnit creates one instance of the class per test, so each test gets its own folder, which
    /// DisposeAsync disposes.
    /// </summary>
    private readonly TemporaryDataFolder folder = new TemporaryDataFolder();
    private Microsoft.AspNetCore.Builder.WebApplication server;
    private string url;

    public async Task InitializeAsync()
    {
      // The trailing slash matters: the tests build further URLs by appending paths straight onto
      // it, such as sso/callback.
      url = $"http://127.0.0.1:{FreePort()}/";
      server = ApiServer.Server.Create(url);
      await server.StartAsync();
      // ApiHelper is static, so this has to be called again for every test; the failure test later
      // re-targets it with Init(null).
      ApiHelper.Init(url);
    }

    public async Task DisposeAsync()
    {
      // This also runs when the test has already stopped the server itself, as the failure test
      // does.
      await server.StopAsync();
      folder.Dispose();
    }

    public static int FreePort()
    {
      // Port 0 lets the operating system pick a free port; stopping the listener releases it so
      // the server can bind the same number.
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      var port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    public static Task<(bool IsSuccess, object Response)> Call(Action<ApiHelper.ApiCallback> call)
    {
      // RunContinuationsAsynchronously keeps the awaiting test code from running inline inside
      // ApiHelper's callback. The callback must fire exactly once: a second SetResult throws
      // InvalidOperationException, and a callback that never fires leaves the task incomplete.
      var answer = new TaskCompletionSource<(bool, object)>(TaskCreationOptions.RunContinuationsAsynchronously);
      call((isSuccess, response) => answer.SetResult((isSuccess, response)));
      return answer.Task;
    }

    private async Task SignIn(string email = "anna@mellatec.test")
    {
      var (isSuccess, response) = await Call(cb => ApiHelper.SignIn(email, "Passw0rd!", cb));
      Assert.True(isSuccess);
      // A failed sign-in stops at the assertion, so the cast only ever sees a successful response.
      Settings.UserToken = ((SignInResponse)response).Token;
    }

    [Fact]
    public async Task SignInGivesATokenForTheRightPasswordOnly()
    {
      var wrong = await Call(cb => ApiHelper.SignIn("anna@mellatec.test", "nope", cb));
      Assert.False(wrong.IsSuccess);
      // A failed call reports false and passes the HTTP status code itself as the response object.
      Assert.Equal(HttpStatusCode.Unauthorized, wrong.Response);

      var right = await Call(cb => ApiHelper.SignIn("anna@mellatec.test", "Passw0rd!", cb));
      var signIn = Assert.IsType<SignInResponse>(right.Response);
      Assert.False(string.IsNullOrEmpty(signIn.Token));
      Assert.Equal("anna@mellatec.test", signIn.User.Email);
      Assert.False(signIn.IsSSOUser);

      // An unknown address is also answered with Unauthorized.
      Assert.Equal(HttpStatusCode.Unauthorized, (await Call(cb => ApiHelper.ResetPassword("nobody@mellatec.test", cb))).Response);
      Assert.True((await Call(cb => ApiHelper.ResetPassword("anna@mellatec.test", cb))).IsSuccess);

      var redirect = $"{url}sso/callback";
      // Redirects are not followed, so the authorize endpoint's Location header can be read. Its
      // query carries code, session_state and state, which are handed to SignInSSO.
      using (var browser = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false }))
      {
        var location = (await browser.GetAsync($"{url}sso/authorize?redirect_uri={Uri.EscapeDataString(redirect)}&state=s1&login_hint=anna@mellatec.test")).Headers.Location;
        var query = System.Web.HttpUtility.ParseQueryString(location.Query);
        var sso = await Call(cb => ApiHelper.SignInSSO(query["code"], query["session_state"], query["state"], redirect, cb));
        Assert.True(((SignInResponse)sso.Response).IsSSOUser);
        // The same code is refused the second time, so each authorization code works only once.
        Assert.Equal(HttpStatusCode.Unauthorized, (await Call(cb => ApiHelper.SignInSSO(query["code"], query["session_state"], query["state"], redirect, cb))).Response);
        Settings.UserToken = ((SignInResponse)sso.Response).Token;
        // Signing out an SSO user gives a redirect to the server's logout path; a password user
        // gets a null RedirectUrl in the failure test.
        Assert.Contains("sso/logout", ((SignOutResponse)(await Call(cb => ApiHelper.SignOut(null, cb))).Response).RedirectUrl);
      }
    }

    [Fact]
    public async Task BrandsComeWithTheirThemesAndLanguages()
    {
      await SignIn();

      var brands = (BusinessInformations)(await Call(ApiHelper.GetBusinessUnits)).Response;

      // There are three brands. Single then requires exactly one of them to be marked as the
      // default.
      Assert.Equal(3, brands.BusinessUnitsCountries.Count);
      var chosen = brands.BusinessUnitsCountries.Single(brand => brand.IsDefault);
      Assert.NotNull(chosen.Theme.PrimaryColor);
      Assert.Contains(brands.CountriesLanguages, language => language.CountryId == chosen.CountryId);
      Assert.NotNull(brands.Language);
      // This picks any language other than the current one. First throws if the list offers only
      // the current language.
      var otherLanguage = brands.CountriesLanguages.First(language => language.LanguageId != brands.Language.Id).LanguageId;
      Assert.True((await Call(cb => ApiHelper.SetLanguage(otherLanguage, cb))).IsSuccess);
      // SetLanguage is checked by reading the brands back: Language.Id now names the chosen
      // language.
      Assert.Equal(otherLanguage, ((BusinessInformations)(await Call(ApiHelper.GetBusinessUnits)).Response).Language.Id);

      var other = brands.BusinessUnitsCountries.First(brand => !brand.IsDefault);
      Assert.True((await Call(cb => ApiHelper.SetDefaultBrand(other, cb))).IsSuccess);
      brands = (BusinessInformations)(await Call(ApiHelper.GetBusinessUnits)).Response;
      // Changing the default moves IsDefault to the chosen country, and still to one brand only.
      Assert.True(brands.BusinessUnitsCountries.Single(brand => brand.IsDefault).CountryId == other.CountryId);
    }

    [Fact]
    public async Task CategoriesAndSearchFollowTheBrandAndLanguage()
    {
      await SignIn();

      // The two calls differ only in the third argument, and the first category's name differs
      // between them.
      var english = (CategoriesWithDocumentsResponse)(await Call(cb => ApiHelper.GetCategoriesWithDocuments(1, 1, 1, cb))).Response;
      Assert.NotEmpty(english.Categories);
      Assert.Contains(english.Categories, category => category.Categories?.Count > 0);
      Assert.Contains(english.Documents, document => document.GetDocumentType() == DocumentType.Video);
      // Every document id listed by a top-level category must appear in Documents. Nested
      // categories are not walked, and a null DocumentIds counts as empty.
      Assert.All(english.Categories.SelectMany(category => category.DocumentIds ?? new List<int>()), id => Assert.Contains(english.Documents, document => document.Id == id));

      var polish = (CategoriesWithDocumentsResponse)(await Call(cb => ApiHelper.GetCategoriesWithDocuments(1, 1, 2, cb))).Response;
      Assert.NotEqual(english.Categories[0].Name, polish.Categories[0].Name);

      // Search ignores case: the upper-case query must match names that contain it in lower case.
      // A query with no match gives an empty list, not null, since Assert.Empty throws on null.
      var found = (List<Document>)(await Call(cb => ApiHelper.GetSearchForDocuments(1, 1, 1, "BURGER", cb))).Response;
      Assert.NotEmpty(found);
      Assert.All(found, document => Assert.Contains("burger", document.Name, StringComparison.OrdinalIgnoreCase));
      Assert.Empty((List<Document>)(await Call(cb => ApiHelper.GetSearchForDocuments(1, 1, 1, "zzzz", cb))).Response);
    }

    [Fact]
    public async Task NotificationsAreReadAndDeleted()
    {
      await SignIn();
      var brand = new BusinessUnitCountry { BusinessUnitId = 1, CountryId = 1 };

      var list = (List<Notification>)(await Call(cb => ApiHelper.GetUserNotifications(90, brand, cb))).Response;
      // The seed data must hold at least one unread notification; First throws otherwise.
      var unread = list.First(notification => !notification.ReadOn);

      var opened = (Notification)(await Call(cb => ApiHelper.GetNotification(unread.Id, cb))).Response;
      Assert.Equal(unread.Title, opened.Title);
      Assert.False(opened.ReadOn);
      // Opening a notification marks it read but returns it as it was before. So the first fetch
      // shows ReadOn false and the second shows true.
      Assert.True(((Notification)(await Call(cb => ApiHelper.GetNotification(unread.Id, cb))).Response).ReadOn);
      Assert.True((await Call(cb => ApiHelper.DeleteNotification(unread.Id, cb))).IsSuccess);

      var after = (List<Notification>)(await Call(cb => ApiHelper.GetUserNotifications(90, brand, cb))).Response;
      // Deleting removes exactly one entry, and the deleted id then answers NotFound.
      Assert.Equal(list.Count - 1, after.Count);
      Assert.Equal(HttpStatusCode.NotFound, (await Call(cb => ApiHelper.GetNotification(unread.Id, cb))).Response);
      Assert.True((await Call(cb => ApiHelper.SendFirebaseToken("device-token", cb))).IsSuccess);
    }

    [Fact]
    public async Task QuizGameChallengesAndTheBotLimit()
    {
      await SignIn();

      var game = (QuizGameInfoResponse)(await Call(cb => ApiHelper.GetQuizGameInfo(1, 1, cb))).Response;
      Assert.True(game.IsActive);
      Assert.False(string.IsNullOrEmpty(game.User.UserId));
      Assert.NotEmpty(game.GlobalRanking);
      Assert.NotEmpty(game.RestaurantsRanking);
      // This loads the game info into QuizHelper, from which QuizGameId and
      // AvailableChallangesWithBotCount are read below.
      QuizHelper.Instance.RebuildHelper(game);

      var users = (List<QuizUser>)(await Call(cb => ApiHelper.GetSearchForQuizUsers(1, 1, "piot", cb))).Response;
      // The search term must match exactly one user; Single throws otherwise.
      var invited = (Challenge)(await Call(cb => ApiHelper.SendInvitation(QuizHelper.QuizGameId, users.Single().UserId, cb))).Response;
      Assert.Equal(QuizChallengeStatus.Invitation, invited.Status);
      // StatusInfo must equal the app's resource text for that key in the current UI culture.
      Assert.Equal(AppResourcesText("ChallengeSentInvitation"), invited.StatusInfo);

      var random = (Challenge)(await Call(cb => ApiHelper.GetRandomChallenge(QuizHelper.QuizGameId, cb))).Response;
      Assert.NotEqual(game.User.UserId, random.OpponentUser.UserId);

      // This uses up the bot allowance taken from the loaded game info; .Value throws if that
      // count is null.
      for (var left = QuizHelper.AvailableChallangesWithBotCount.Value; left > 0; left--)
      {
        Assert.IsType<Challenge>((await Call(cb => ApiHelper.GetPlayWithBotChallenge(QuizHelper.QuizGameId, cb))).Response);
      }
      var refused = await Call(cb => ApiHelper.GetPlayWithBotChallenge(QuizHelper.QuizGameId, cb));
      Assert.False(refused.IsSuccess);
      // The refusal arrives as a LocalizedExceptionResponse whose Message is the error key rather
      // than translated text.
      Assert.Equal("QUIZ_CHALLENGE_BOT_LIMIT", Assert.IsType<LocalizedExceptionResponse>(refused.Response).Message);

      var avatars = (List<UserAvatar>)(await Call(ApiHelper.GetQuizUserAvatars)).Response;
      Assert.Contains(avatars, avatar => avatar.Type == QuizAvatarType.Female);
      Assert.True((await Call(cb => ApiHelper.SetQuizUserAvatar(avatars.Last().Id, QuizHelper.QuizGameId, cb))).IsSuccess);
      Assert.True((await Call(cb => ApiHelper.SetQuizUserNickname("Anna the Great", cb))).IsSuccess);

      game = (QuizGameInfoResponse)(await Call(cb => ApiHelper.GetQuizGameInfo(1, 1, cb))).Response;
      Assert.Equal(avatars.Last().Id, game.User.AvatarId);
      Assert.Equal("Anna the Great", game.User.Nickname);
      // Reloading the game shows the new avatar and nickname, and an allowance of 0 after the loop
      // above.
      Assert.Equal(0, game.AvailableChallengesWithBotCount);
    }

    [Fact]
    public async Task FailuresReachTheCallbackAsTheCallersExpect()
    {
      Settings.UserToken = "not-a-token";
      // A token the server does not know gives Unauthorized, before any sign-in has happened.
      Assert.Equal(HttpStatusCode.Unauthorized, (await Call(ApiHelper.GetBusinessUnits)).Response);

      await SignIn();
      var signOut = (SignOutResponse)(await Call(cb => ApiHelper.SignOut(null, cb))).Response;
      Assert.Null(signOut.RedirectUrl);
      // After sign-out, the token still stored in Settings is rejected.
      Assert.Equal(HttpStatusCode.Unauthorized, (await Call(ApiHelper.GetBusinessUnits)).Response);

      // The order matters here. With the server stopped, the URL is set but unreachable, which
      // gives NotReachable. Only Init(null), with no URL at all, gives NotSupported.
      await server.StopAsync();
      Assert.Equal(NetworkStatus.NotReachable, (await Call(ApiHelper.GetBusinessUnits)).Response);

      ApiHelper.Init(null);
      Assert.Equal(NetworkStatus.NotSupported, (await Call(ApiHelper.GetBusinessUnits)).Response);
    }

    [Fact]
    public async Task EndpointIsChosenByAppVersion()
    {
      // These URLs are only compared, never contacted.
      var resolver = new EndpointResolver(Options.Create(new EndpointResolverOptions
      {
        Endpoints = new List<Endpoint>
        {
          new Endpoint { MinVersion = "1.0", MaxVersion = "2.0", Url = "http://127.0.0.1:5080/" },
          new Endpoint { MinVersion = "2.0", Url = "http://127.0.0.1:5081/" }
        }
      }));

      Assert.Equal("http://127.0.0.1:5080/", (await resolver.ResolveVersion(new System.Version("1.4.2"))).Url);
      // 2.0 is both the first entry's MaxVersion and the second entry's MinVersion, and the test
      // expects the second. A version of 0.9, below every MinVersion, gives null.
      Assert.Equal("http://127.0.0.1:5081/", (await resolver.ResolveVersion(new System.Version("2.0"))).Url);
      Assert.Null(await resolver.ResolveVersion(new System.Version("0.9")));
    }

    [Fact]
    public void ChallengesWaitingForTheUserComeFirst()
    {
      var opponent = new QuizUser { UserId = "u2" };
      // No server call is made: QuizHelper is filled directly, so the order comes from its sorting
      // alone.
      QuizHelper.Instance.RebuildHelper(new QuizGameInfoResponse
      {
        Challenges = new List<Challenge>
        {
          new Challenge { Id = 1, Status = QuizChallengeStatus.Finished, OpponentUser = opponent },
          new Challenge { Id = 2, Status = QuizChallengeStatus.Accepted, ActionStatus = QuizChallengeActionStatus.OpponentTurn, OpponentUser = opponent },
          new Challenge { Id = 3, Status = QuizChallengeStatus.Invitation, InvitedByQuizUserId = "u1", OpponentUser = opponent },
          new Challenge { Id = 4, Status = QuizChallengeStatus.Invitation, InvitedByQuizUserId = "u2", OpponentUser = opponent },
          new Challenge { Id = 5, Status = QuizChallengeStatus.Accepted, ActionStatus = QuizChallengeActionStatus.AnswerQuestion, OpponentUser = opponent },
          new Challenge { Id = 6, Status = QuizChallengeStatus.Expired, OpponentUser = opponent },
        }
      });

      // Expected order: 5 (user's turn to answer), 4 (invitation from u2, the opponent), 3
      // (invitation by u1), 2 (opponent's turn), then 6 (expired) and 1 (finished).
      Assert.Equal(new[] { 5, 4, 3, 2, 6, 1 }, QuizHelper.GetSortedChallenges().Select(challenge => challenge.Id));
    }

    private static string AppResourcesText(string key)
    {
      // This reads the text in the current UI culture. A missing key gives null, which fails the
      // equality check in the quiz test.
      return Resx.AppResources.ResourceManager.GetString(key);
    }
  }
}
