using MellaTec.Device;
using System;
using System.Threading.Tasks;
using Xunit;

namespace GalveLix.Tests
{
  /// <summary>
  /// The program as a user meets it: the phone stand-in launches MainActivity against the
  /// backend stand-in on the address settings.json names.
  /// </summary>
  public class StartTests : IAsyncLifetime
  {
    private readonly TemporaryDataFolder folder = new TemporaryDataFolder();
    private Microsoft.AspNetCore.Builder.WebApplication server;
    private Phone phone;

    public async Task InitializeAsync()
    {
      server = ApiServer.Server.Create("http://127.0.0.1:5080");
      await server.StartAsync();
    }

    public async Task DisposeAsync()
    {
      phone?.Stop();
      await server.StopAsync();
      folder.Dispose();
    }

    private string Start(bool tablet = false)
    {
      phone?.Stop();
      phone = new Phone(new PhoneOptions { DataDir = folder.Path, Tablet = tablet, Locale = "en-US" });
      phone.Start(typeof(MellaTec.Droid.MainActivity).Assembly);
      return phone.Screen();
    }

    private string SignIn(string password = "Passw0rd!")
    {
      phone.Run("type emailInput anna@mellatec.test");
      phone.Run("type passwordInput " + password);
      return phone.Run("tap btnSignIn");
    }

    [Fact]
    public void FirstStartSignsInToTheThemedDashboard()
    {
      Assert.Contains("LoginPage", Start());

      Assert.Contains("Please enter your email address and password", phone.Run("tap btnSignIn"));
      phone.Run("answer OK");
      Assert.Contains("Wrong email or password", SignIn("wrong"));
      phone.Run("answer OK");

      var dashboard = SignIn();
      Assert.Contains("stack: NavigationPage[DashboardPage]", dashboard);
      Assert.Contains("status bar #FF172554", dashboard);
      Assert.Contains("Notifications (", dashboard);
      Assert.Null(phone.Crash);
    }

    [Fact]
    public void SecondStartGoesStraightToTheDashboard()
    {
      Start();
      SignIn();

      Assert.Contains("NavigationPage[DashboardPage]", Start());
    }
  }
}
