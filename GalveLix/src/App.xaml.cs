/*
 * Builds the app's configuration and service container from an embedded settings file, applies the
 * device culture, resolves the API endpoint for the current Version synchronously, then opens the
 * login page when no user token is stored or the splash page otherwise. Lifecycle callbacks keep a
 * static foreground flag that other code can read.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GalveLix.Helpers;
using GalveLix.Helpers.EndpointResolver;
using GalveLix.Screens;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GalveLix
{
	public partial class App : Application
	{
		public static readonly string APPNAME = "MellaTec";

		private IServiceProvider serviceProvider;

		public static bool IsInForeground { get; set; } = false;

		public static int StatusBarHeight, DisplayHeight, DisplayWidth;
		public static double DensityRatio;

		public static string Version;

		private static volatile App _instance;

		public static App Instance()
		{
			return _instance;
		}

		public App()
		{
			InitializeComponent();
			// Must run before ResolveEndpoint, which reads the serviceProvider set here.
			Startup();
			Resx.AppResources.Culture = DependencyService.Get<Interfaces.ILocalize>().GetCurrentCultureInfo(); // set the RESX for resource localization
			DependencyService.Get<Interfaces.ILocalize>().SetLocale(Resx.AppResources.Culture);              // set the Thread for locale-aware methods


			_instance = this;

			NotificationHelper.Instance(this);
			Logger.SetAppLanguage(Resx.AppResources.Culture);
			ResolveEndpoint();

			if (Settings.UserToken == null)
			{
				MainPage = new NavigationPage(new LoginPage());
			}
			else
			{
				MainPage = new NavigationPage(new SplashPage());
			}
		}

		protected override void OnStart()
		{
			IsInForeground = true;
		}

		protected override void OnSleep()
		{
			IsInForeground = false;
		}

		protected override void OnResume()
		{
			IsInForeground = true;
		}

		private void ResolveEndpoint()
		{
			// Blocks the constructor until resolution finishes, so ApiHelper is initialised before
			// any page is created; a null result passes a null Url to Init.
			Task.Run(async () =>
			{
				var endpoint = await serviceProvider.GetService<EndpointResolver>().ResolveVersion(new Version(Version));
				ApiHelper.Init(endpoint?.Url);
			}).Wait();
		}

		private void Startup()
		{
			var configurationRoot = Setup.ConfigureNetStandardProject(Setup.Configuration).Build();
			this.serviceProvider = Setup.DependencyInjection.ConfigureNetStandardProject(configurationRoot).BuildServiceProvider();
		}
	}

	public static class Setup
	{
		/// <summary>
		/// Each access returns a fresh builder, so nothing is shared between calls.
		/// </summary>
		public static ConfigurationBuilder Configuration
		{
			get { return new ConfigurationBuilder(); }
		}

		public static IServiceCollection DependencyInjection
		{
			get { return new ServiceCollection(); }
		}

		public static ConfigurationBuilder ConfigureNetStandardProject(this ConfigurationBuilder builder)
		{
			// The file is required and not reloaded; Build throws if settings.json is not embedded
			// in this assembly.
			builder.AddJsonFile(new Microsoft.Extensions.FileProviders.EmbeddedFileProvider(typeof(Setup).Assembly), "settings.json", false, false);
			return builder;
		}

		public static IServiceCollection ConfigureNetStandardProject(this IServiceCollection serviceCollection, IConfigurationRoot configurationRoot)
		{
			// Binds the EndpointResolver section to options and registers the resolver as
			// transient, so each GetService call creates a new instance.
			serviceCollection
                .Configure<EndpointResolverOptions>(configurationRoot.GetSection("EndpointResolver"))
                .AddTransient<EndpointResolver>();

			return serviceCollection;
		}
	}
}
