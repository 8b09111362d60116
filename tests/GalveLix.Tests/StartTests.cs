/*
 * End-to-end tests that drive MainActivity through a Phone object and a local API server. Each
 * test gets a fresh server before it runs and a temporary data folder, and launches the app with
 * Start. It then sends text commands (type, tap, row, pick, refresh, push, open, answer, back,
 * wait) and checks the screen text each command returns. The screen text names the navigation
 * stack on a line starting with "stack: ", and also shows alerts, popups, rotation and the status
 * bar colour. The device log is searched for expected entries, and some tests stop and recreate
 * the server so the app has to sign in again.
 */
using MellaTec.Device;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;

namespace GalveLix.Tests
{
  /// <summary>
  /// Every job as a user does it: the phone stand-in launches MainActivity against the backend
  /// stand-in on the address settings.json names.
  /// </summary>
  public class StartTests : IAsyncLifetime
  {
    /// <summary>
    /// xUnit builds a new instance for each test, so each test has its own folder. Within a test,
    /// every Start reuses it, which lets a relaunch find what the previous launch stored.
    /// </summary>
    private readonly TemporaryDataFolder folder = new TemporaryDataFolder();
    /// <summary>
    /// Not read-only, because tests that simulate a lost backend stop this server and assign a new
    /// one on the same address.
    /// </summary>
    private Microsoft.AspNetCore.Builder.WebApplication server;
    /// <summary>
    /// Null until the first Start, which the null checks in Start and DisposeAsync rely on.
    /// </summary>
    private Phone phone;

    /// <summary>
    /// Runs before each test, so the app never starts without a server to call.
    /// </summary>
    public async Task InitializeAsync()
    {
      server = ApiServer.Server.Create("http://127.0.0.1:5080");
      await server.StartAsync();
    }

    /// <summary>
    /// Runs after each test even when it fails. The app is stopped before the server, and the
    /// folder is disposed last.
    /// </summary>
    public async Task DisposeAsync()
    {
      phone?.Stop();
      await server.StopAsync();
      folder.Dispose();
    }

    /// <summary>
    /// Stops any running app and launches a new one on the same data folder, so a second call acts
    /// like reopening the app. The en-US locale makes the English texts in the assertions appear,
    /// and tablet switches the device kind. Returns the first screen.
    /// </summary>
    private string Start(bool tablet = false)
    {
      phone?.Stop();
      phone = new Phone(new PhoneOptions { DataDir = folder.Path, Tablet = tablet, Locale = "en-US" });
      phone.Start(typeof(MellaTec.Droid.MainActivity).Assembly);
      return phone.Screen();
    }

    /// <summary>
    /// Fills both login fields and returns the screen after the sign-in tap. Callers override the
    /// defaults to test a refused login or a second user.
    /// </summary>
    private string SignIn(string email = "anna@mellatec.test", string password = "Passw0rd!")
    {
      phone.Run("type emailInput " + email);
      phone.Run("type passwordInput " + password);
      return phone.Run("tap btnSignIn");
    }

    /// <summary>
    /// Runs the commands in order and returns only the last screen. With no commands it returns an
    /// empty string.
    /// </summary>
    private string Run(params string[] commands)
    {
      var screen = "";
      foreach (var command in commands)
      {
        screen = phone.Run(command);
      }
      return screen;
    }

    /// <summary>
    /// Returns the first line starting with "stack: ". First throws when there is none, which fails
    /// the calling test.
    /// </summary>
    private static string Stack(string screen)
    {
      return screen.Split('\n').First(line => line.StartsWith("stack: "));
    }

    [Fact]
    public void FirstStartSignsInToTheThemedDashboard()
    {
      Assert.Contains("LoginPage", Start());

      // Tapping sign-in with empty fields raises an alert, and "answer OK" dismisses it before the
      // next attempt.
      Assert.Contains("Please enter your email address and password", phone.Run("tap btnSignIn"));
      phone.Run("answer OK");
      Assert.Contains("Wrong email or password", SignIn(password: "wrong"));
      phone.Run("answer OK");

      // A successful login lands on the dashboard with the brand's status bar colour. The log is
      // also expected to hold a "Licence refused" entry.
      var dashboard = SignIn();
      Assert.Equal("stack: NavigationPage[DashboardPage]", Stack(dashboard));
      Assert.Contains("status bar #FF172554", dashboard);
      Assert.Contains("Kuchnia", dashboard);
      Assert.Contains(phone.Log, line => line.Contains("Licence refused"));
    }

    [Fact]
    public void SingleSignOnSignsInWithTheCodeFromTheRedirect()
    {
      Start();
      phone.Run("type emailInput anna@mellatec.test");

      // The stack is read only after the wait, once the single sign-on flow has completed and
      // navigated.
      Assert.Equal("stack: NavigationPage[DashboardPage]", Stack(Run("tap btnSSO", "wait 300")));
      Assert.True(Helpers.Settings.IsSSOUser);

      // Logging out from settings returns to the login page and removes the stored token.
      Assert.Equal("stack: NavigationPage[LoginPage]", Stack(Run("tap Settings", "tap logout", "wait 300")));
      Assert.Null(Helpers.Settings.UserToken);
    }

    [Fact]
    public void ResetPasswordChecksTheEmailFirst()
    {
      Start();
      phone.Run("tap btnForgotPassword");

      // Validation runs in a fixed order: empty email, bad format, unknown user, then success.
      // Each alert is dismissed before the next input.
      Assert.Contains("Please enter your email address", phone.Run("tap resetBtn"));
      Assert.Contains("wrong format", Run("answer OK", "type emailInput anna", "tap resetBtn"));
      Assert.Contains("User not found", Run("answer OK", "type emailInput nobody@mellatec.test", "tap resetBtn"));
      Assert.Contains("ResetPasswordCompletePage", Stack(Run("answer OK", "type emailInput anna@mellatec.test", "tap resetBtn")));
    }

    [Fact]
    public async Task SecondStartUsesTheStoredTokenAndSignsInAgainWhenItIsGone()
    {
      Start();
      SignIn();
      // A second launch on the same folder opens the dashboard without showing the login page.
      Assert.Equal("stack: NavigationPage[DashboardPage]", Stack(Start()));

      // A new backend knows no session: the app signs in again with the stored credentials.
      await server.StopAsync();
      server = ApiServer.Server.Create("http://127.0.0.1:5080");
      await server.StartAsync();

      Start();
      // After the relaunch, the dashboard is expected once 500 ms have passed.
      Assert.Equal("stack: NavigationPage[DashboardPage]", Stack(Run("wait 500")));
    }

    [Fact]
    public void HomeShowsCategoriesDocumentsAndVideosFullScreen()
    {
      Start();
      SignIn();

      // The first row opens a category, and a row in that category's list opens a document in the
      // full-screen page with rotation unlocked. Three backs return to the list and lock rotation
      // again.
      Assert.Contains("Burgery", phone.Run("row categoryList 0"));
      Assert.Contains("Przepis na klasycznego burgera", phone.Run("row categoryAndDocuments 0"));
      var document = phone.Run("row categoryAndDocuments 0");
      Assert.Contains("WebFullscreenMediaPage", Stack(document));
      Assert.Contains("rotation free", document);
      Assert.Contains("Opiecz bułkę", document);
      Assert.Contains("rotation locked", Run("back", "back", "back"));

      // A video opens the same way, through a nested category, and also unlocks rotation.
      var video = Run("row categoryList 0", "row categoryAndDocuments 1", "row categoryAndDocuments 0");
      Assert.Contains("Procedura mycia rąk", video);
      Assert.Contains("rotation free", video);
      Assert.Contains("Kuchnia", Run("back", "back", "back", "refresh categoryList"));

      // A recycled row takes each category's own size, background and underline.
      var cell = new Models.DataTemplates.CategoryViewCell();
      // The cell's children are reached by position: layer 0 is the background image and layer 2
      // is a grid whose second child is the title. Changing that layout breaks these casts.
      var layers = ((AbsoluteLayout)cell.View).Children;
      var title = (Label)((Grid)layers[2]).Children[1];
      // Binding under pl-PL checks that a size written with a dot still gives 20.5. Without a
      // BackgroundUrl, the background layer stays hidden.
      ModelTests.InCulture("pl-PL", () => cell.BindingContext = new Models.Category { Name = "Kuchnia", FontSize = "20.5", IsFontUnderline = true, BackgroundColor = "#DC2626FF" });
      Assert.Equal(20.5, title.FontSize);
      Assert.False(layers[0].IsVisible);
      // Rebinding the same cell to a category with a background and no underline must show the
      // layer and drop the underline effect left by the first binding.
      cell.BindingContext = new Models.Category { Name = "Bar", BackgroundUrl = "img/bar.png" };
      Assert.True(layers[0].IsVisible);
      Assert.DoesNotContain(title.Effects, effect => effect is Helpers.Controls.UnderlineEffect);
    }

    [Fact]
    public void SearchNeedsThreeLetters()
    {
      Start();
      SignIn();
      phone.Run("tap btnSearch");

      // Three letters give 2 results after the 800 ms wait. Two letters give none.
      var found = Run("type search bur", "wait 800");
      Assert.Contains("(2 rows)", found);
      Assert.Contains("Składanie cheeseburgera", found);
      Assert.Contains("(0 rows)", phone.Run("type search bu"));

      // The same kind of search, opened from inside the first category, gives a single result.
      Assert.Contains("(1 rows)", Run("back", "row categoryList 0", "tap btnSearch", "type search chees", "wait 800"));
    }

    [Fact]
    public void NotificationsAreReadDeletedAndArriveByPush()
    {
      Start();
      SignIn();

      // Opening a notification shows it in a popup and lowers the count from 3 to 2.
      var list = phone.Run("tap Notifications");
      Assert.Contains("Notifications (3)", list);
      var opened = phone.Run("row notificationList 0");
      Assert.Contains("POPUP NotificationPopup", opened);
      Assert.Contains("Notifications (2)", opened);

      // The row's delete button is tapped through the path notificationList/0/deleteButton.
      Assert.Contains("(4 rows", Run("back", "tap notificationList/0/deleteButton", "wait 300"));

      // A push for notification 9 raises the count back to 3. Opening notification 3 from a push
      // shows its text and lowers the count again.
      Assert.Contains("Notifications (3)", Run("tap Home", "push {\"NotificationId\":\"9\"}"));
      var pushed = Run("open {\"NotificationId\":\"3\"}", "wait 300");
      Assert.Contains("Hygiene audit", pushed);
      Assert.Contains("Notifications (2)", pushed);
    }

    [Fact]
    public void SettingsChangeBrandLanguageAndTheDefaultCategory()
    {
      Start();
      SignIn();
      phone.Run("tap Settings");

      // Picking index 1 in the language picker switches the label and the home texts to English.
      phone.Run("pick defaultLanguagePicker 1");
      Assert.Contains("Language  (English)", Run("wait 300", "tap Settings"));
      Assert.Contains("Kitchen", Run("tap Home"));

      // The pinned default category shows in settings and survives a refresh. It is stored once,
      // with brand ids 1 and 1.
      var pinned = Run("tap Settings", "pick defaultCategoryPicker 1");
      Assert.Contains("Default category  (Kitchen)", pinned);
      Assert.Contains("Default category  (Kitchen)", Run("tap Home", "refresh categoryList", "wait 300", "tap Settings"));
      var defaultCategory = Assert.Single(Helpers.Settings.DefaultCategory.DefaultCategories);
      Assert.Equal(("Kitchen", 1, 1), (defaultCategory.category.Name, defaultCategory.BusinessUnitId, defaultCategory.CountryId));
      phone.Run("wait 300");
      // With a default category stored, a fresh launch opens that category on top of the
      // dashboard.
      Assert.Equal("stack: NavigationPage[DashboardPage > CategoryPage]", Stack(Start()));

      var about = Run("back", "tap Settings", "tap aboutApp");
      Assert.Contains("MellaBurger", about);
      Assert.Contains("help", Run("back", "tap help").ToLowerInvariant());

      // Picking the brand at index 2 changes the status bar colour and the brand name shown in
      // settings.
      var pizza = Run("back", "tap Settings", "pick brandsPicker 2", "wait 300");
      Assert.DoesNotContain("status bar #FF172554", pizza);
      Assert.Contains("MellaPizza", Run("tap Settings"));
    }

    [Fact]
    public void LogoutReturnsToSignIn()
    {
      Start();
      SignIn();

      Assert.Equal("stack: NavigationPage[LoginPage]", Stack(Run("tap Settings", "tap logout", "wait 300")));
      // The logout persists, so a relaunch stays on the login page.
      Assert.Equal("stack: NavigationPage[LoginPage]", Stack(Start()));
    }

    [Fact]
    public void QuizAsksForANicknameFirstThenPlays()
    {
      Start();
      // A different user, who has no nickname yet, is sent to the quiz welcome page first.
      SignIn("jan@mellatec.test");

      Assert.Contains("WelcomeScreenPage", Stack(Run("tap Quiz", "wait 300")));
      phone.Run("tap btnSetUsername");
      // A three-letter name is refused for its length and a name with punctuation for its
      // characters. A name of letters and a space is accepted and shown on the quiz dashboard.
      Assert.Contains("5 to 25 characters", Run("type nicknameInput Jan", "tap btnChange"));
      Assert.Contains("only letters", Run("answer Close", "type nicknameInput Jan!!!", "tap btnChange"));
      Assert.Equal("stack: NavigationPage[DashboardPage > QuizDashboard]", Stack(Run("answer Close", "type nicknameInput Janek Z", "tap btnChange", "wait 300")));
      Assert.Contains("\"Janek Z\"", phone.Screen());
    }

    [Fact]
    public void QuizChallengesRandomChosenAndTheBot()
    {
      Start();
      SignIn();
      phone.Run("tap Quiz");

      // A random game opens the challenge page at category choice, and the log shows a raw
      // resource being played.
      Assert.Contains("ChallengePage", Stack(Run("tap randomGameBtn/btn", "wait 300")));
      Assert.Contains("CHOOSE A CATEGORY", phone.Screen());
      Assert.Contains(phone.Log, line => line.Contains("Playing raw resource 0x7f050001"));

      phone.Run("back");
      // Searching players and choosing one raises an invitation popup. Confirming returns to the
      // quiz dashboard.
      Run("tap findGameBtn/btn", "type search piot", "wait 800");
      Assert.Contains("POPUP ChallengeInvitationPopup", phone.Run("row QuizUsersList 0"));
      Assert.Equal("stack: NavigationPage[DashboardPage > QuizDashboard]", Stack(Run("tap confirmButton", "wait 300")));

      // Three bot games open normally. The fourth attempt shows the limit popup, and back closes
      // only the popup.
      for (var i = 0; i < 3; i++)
      {
        Assert.Contains("ChallengePage", Stack(Run("tap botGameBtn/btn", "wait 300")));
        phone.Run("back");
      }
      Assert.Contains("POPUP QuizChallengeWithBotLimitPopup", Run("wait 300", "tap botGameBtn/btn"));
      Assert.DoesNotContain("POPUP", phone.Run("back"));
      Assert.Equal("stack: NavigationPage[DashboardPage > QuizDashboard]", Stack(phone.Screen()));
    }

    [Fact]
    public void QuizRankingsAndPlayerSettings()
    {
      Start();
      SignIn();
      phone.Run("tap Quiz");

      // Each tab of the ranking page is checked for a text it should show.
      var ranking = phone.Run("tap Global ranking");
      Assert.Contains("AnnaQ", ranking);
      Assert.Contains("Restaurant", Run("tap btnRestaurants"));
      Assert.Contains("Challenges played", Run("tap btnStats"));

      // After the nickname change the app stays on the quiz settings page, from which the avatar
      // page opens.
      Run("tap btnSettings", "tap changeUsernameBtn/btn");
      Assert.Equal("stack: NavigationPage[DashboardPage > QuizDashboard > QuizSettingsPage]", Stack(Run("type nicknameInput Anna Nowa", "tap btnChange", "wait 300")));
      Run("tap changeAvatarBtn/btn", "wait 300");
      Assert.Contains("ChangeAvatarPage", Stack(phone.Screen()));
    }

    [Fact]
    public void ChangeAvatarWrapsAroundAndSaves()
    {
      Start();
      SignIn();
      Run("tap Quiz", "tap btnSettings", "tap changeAvatarBtn/btn", "wait 300");

      // Previous from the first female avatar lands on f2 and next returns to f1, so the choice
      // wraps around. The male type then starts at m1.
      Assert.Contains("currentAvatar: http://127.0.0.1:5080/img/avatar-f1.png", phone.Screen());
      Assert.Contains("currentAvatar: http://127.0.0.1:5080/img/avatar-f2.png", phone.Run("tap arrowPrev"));
      Assert.Contains("currentAvatar: http://127.0.0.1:5080/img/avatar-f1.png", phone.Run("tap arrowNext"));
      Assert.Contains("currentAvatar: http://127.0.0.1:5080/img/avatar-m1.png", phone.Run("tap typeMale"));

      Assert.Contains("QuizSettingsPage]", Stack(Run("tap confirmBtn", "wait 300")));
      // Confirming returns to quiz settings and stores avatar id 1 on the quiz user.
      Assert.Equal(1, Helpers.QuizHelper.User.AvatarId);
    }

    [Fact]
    public async Task FailedRequestsOfferRetrySignInAgainOrShowTheGenericError()
    {
      Start();
      SignIn();

      // With the server stopped, a refresh shows the unreachable alert with a Retry answer.
      await server.StopAsync();
      var offline = phone.Run("refresh categoryList");
      Assert.Contains("The server cannot be reached", offline);
      Assert.Contains("[Retry]", offline);

      // The new backend knows no session: the retry signs in again by itself and loads.
      server = ApiServer.Server.Create("http://127.0.0.1:5080");
      await server.StartAsync();
      // After Retry and the wait, no alert is left and the categories are loaded.
      var retried = Run("answer Retry", "wait 500");
      Assert.DoesNotContain("ALERT", retried);
      Assert.Contains("Kuchnia", retried);

      // Opening a notification id the server does not know shows the generic error.
      Assert.Contains("Something went wrong", Run("open {\"NotificationId\":\"99\"}", "wait 300"));
    }

    [Fact]
    public void QuizChallengePushOpensTheChallengeAndTabletsHaveNoQuiz()
    {
      Start();
      SignIn();

      // The dashboard went away and came back, so it subscribed again: still one quiz opens.
      var opened = Run("row categoryList 0", "back", "open {\"QuizChallengeId\":\"3\",\"BusinessUnitId\":\"1\",\"CountryId\":\"1\",\"Status\":\"YourTurn\"}", "wait 500");
      // Only one ChallengePage is on the stack, even though the dashboard subscribed a second
      // time.
      Assert.Equal("stack: NavigationPage[DashboardPage > QuizDashboard > ChallengePage]", Stack(opened));

      Start(tablet: true);
      // On a tablet, the Quiz tab shows a message instead of opening the quiz.
      Assert.Contains("The quiz is not available on tablets", phone.Run("tap Quiz"));
    }

    [Fact]
    public void HardwareBackClosesPopupsThenPagesThenLeaves()
    {
      Start();
      SignIn();
      Run("tap Notifications", "row notificationList 0");

      // Back closes the open notification popup first, then the category page, and from the
      // dashboard it leaves the app.
      Assert.DoesNotContain("POPUP", phone.Run("back"));
      Assert.Contains("CategoryPage", Stack(Run("tap Home", "row categoryList 0")));
      Assert.Equal("stack: NavigationPage[DashboardPage]", Stack(phone.Run("back")));
      phone.Run("back");
      Assert.True(phone.HasLeft);
    }

    [Fact]
    public void CrashlyticsLogsAnUnobservedException()
    {
      Start();
      // The faulted task is never awaited, so its exception is only reported when the task is
      // finalized. The loop forces collection and finalizers up to 40 times, 50 ms apart (about 2
      // s), stopping once the log shows the message.
      FailInTheBackground();
      for (var i = 0; i < 40 && !phone.Log.Any(line => line.Contains("lost task")); i++)
      {
        GC.Collect();
        GC.WaitForPendingFinalizers();
        System.Threading.Thread.Sleep(50);
      }
      Assert.Contains(phone.Log, line => line.Contains("Crashlytics") && line.Contains("lost task"));
    }

    /// <summary>
    /// The task is started and dropped inside its own method, so no variable in the test keeps it
    /// reachable and the collector can finalize it.
    /// </summary>
    private static void FailInTheBackground()
    {
      Task.Run(() => throw new InvalidOperationException("lost task"));
    }
  }
}
