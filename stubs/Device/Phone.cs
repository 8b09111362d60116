// Stand-in for the phone: launches the app's MainLauncher activity on the UI thread, takes the user's commands,
// waits until the UI is idle and shows the screen. Usable from the console (Program) and in-process from tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using AndroidLog = Android.Util.Log;
using FormsApplication = Xamarin.Forms.Application;

namespace MellaTec.Device
{
    public sealed class PhoneOptions
    {
        /// <summary>The Android head assembly (default: MellaTecDroid.dll next to the device).</summary>
        public string AppPath { get; set; }
        public Assembly AppAssembly { get; set; }
        public bool Tablet { get; set; }
        /// <summary>The phone's data folder (default: MELLATEC_DATA_DIR, else data/ next to the device).</summary>
        public string DataDir { get; set; }
        /// <summary>The phone's locale, e.g. "en-US" (default: MELLATEC_LOCALE, else en-US).</summary>
        public string Locale { get; set; }
        public int IdleTimeoutMs { get; set; } = 15000;
        /// <summary>Also write the device log to stderr as it comes (debug lines too when Verbose).</summary>
        public bool EchoLog { get; set; }
        public bool Verbose { get; set; }

        public static PhoneOptions FromEnvironment()
        {
            return new PhoneOptions
            {
                AppPath = Environment.GetEnvironmentVariable("MELLATEC_APP"),
                Tablet = string.Equals(Environment.GetEnvironmentVariable("MELLATEC_IDIOM"), "Tablet", StringComparison.OrdinalIgnoreCase),
                DataDir = Environment.GetEnvironmentVariable("MELLATEC_DATA_DIR"),
                Locale = Environment.GetEnvironmentVariable("MELLATEC_LOCALE")
            };
        }
    }

    public class PhoneException : Exception
    {
        public PhoneException(string message) : base(message) { }
    }

    public sealed partial class Phone
    {
        static readonly object phoneLock = new object();
        static Phone current;
        readonly PhoneOptions options;
        readonly List<string> log = new List<string>();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly object dialogSubscriber = new object();
        Looper looper;
        Activity activity;
        CultureInfo oldCulture, oldUiCulture;

        public Phone(PhoneOptions options = null)
        {
            this.options = options ?? PhoneOptions.FromEnvironment();
        }

        FormsApplication App => FormsApplication.Current;
        public bool IsRunning { get; private set; }
        /// <summary>The activity finished (the user left the app, e.g. with back on the first page).</summary>
        public bool HasLeft { get; private set; }
        /// <summary>An exception escaped on the UI thread: the app died.</summary>
        public Exception Crash { get; private set; }
        string DataDir { get; set; }

        public IReadOnlyList<string> Log
        {
            get
            {
                lock (log)
                {
                    return log.ToArray();
                }
            }
        }

        public void Start(Assembly appAssembly)
        {
            options.AppAssembly = appAssembly;
            Start();
        }

        public void Start(string appPath)
        {
            if (appPath != null)
            {
                options.AppPath = appPath;
            }
            Start();
        }

        public void Start()
        {
            lock (phoneLock)
            {
                if (current != null)
                {
                    throw new PhoneException("Another phone is running in this process; stop it first.");
                }
                current = this;
            }
            try
            {
                Launch();
            }
            catch
            {
                Stop();
                throw;
            }
        }

        void Launch()
        {
            var assembly = options.AppAssembly ?? LoadApp(options.AppPath ?? Path.Combine(AppContext.BaseDirectory, "MellaTecDroid.dll"));
            var activityType = FindLauncher(assembly);

            DataDir = Path.GetFullPath(options.DataDir ?? Environment.GetEnvironmentVariable("MELLATEC_DATA_DIR") ?? Path.Combine(AppContext.BaseDirectory, "data"));
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("MELLATEC_DATA_DIR", DataDir);
            // Unlike a real device, the display is fixed by idiom: a 1080×1920 phone at density
            // 2.625 or a 1600×2560 tablet at density 2.
            Resources.System = options.Tablet
                ? new Resources(new DisplayMetrics { WidthPixels = 1600, HeightPixels = 2560, Density = 2f }, 48)
                : new Resources(new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 2.625f }, 63);
            var locale = Java.Util.Locale.ForLanguageTag(options.Locale ?? Environment.GetEnvironmentVariable("MELLATEC_LOCALE") ?? "en-US");
            Java.Util.Locale.Default = locale;
            var culture = CultureInfo.GetCultureInfo(locale.ToLanguageTag());
            oldCulture = CultureInfo.DefaultThreadCurrentCulture;
            oldUiCulture = CultureInfo.DefaultThreadCurrentUICulture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;

            ResetStatics();
            AndroidLog.Clear();
            AndroidLog.Written += OnLog;
            Http.Start();
            looper = Looper.PrepareMainLooper();
            looper.UncaughtException += OnCrash;
            IsRunning = true;
            Write(LogPriority.Info, "Device", $"Starting {activityType.FullName} from {assembly.GetName().Name} ({(options.Tablet ? "tablet" : "phone")}, {locale.ToLanguageTag()}, data {DataDir})");

            UiStep(() =>
            {
                CultureInfo.CurrentCulture = culture;
                CultureInfo.CurrentUICulture = culture;
                MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.AlertArguments>(dialogSubscriber, Page.AlertSignalName, (p, a) => OpenDialog(a));
                MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.ActionSheetArguments>(dialogSubscriber, Page.ActionSheetSignalName, (p, a) => OpenDialog(a));
                MessagingCenter.Subscribe<Page, Xamarin.Forms.Internals.PromptArguments>(dialogSubscriber, Page.PromptSignalName, (p, a) => OpenDialog(a));
                activity = (Activity)Activator.CreateInstance(activityType);
                // The launch intent carries only the MAIN action, without the LAUNCHER category
                // and the flags that a home-screen launch on a device adds.
                activity.Intent = new Intent("android.intent.action.MAIN");
                // Create, start and resume run in the same order as a fresh launch on Android, but
                // the saved state is always null, so restoring after the process is killed never
                // happens here.
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            });
            WaitIdle();
            CheckState();
        }

        public string Run(string command)
        {
            command = (command ?? "").Trim();
            if (command.Length == 0 || command.StartsWith("#"))
            {
                return Screen();
            }
            CheckState();
            var verb = command.Split(' ')[0].ToLowerInvariant();
            var rest = command.Substring(verb.Length).Trim();
            switch (verb)
            {
                case "quit":
                    Stop();
                    return "";
                case "wait":
                    if (!int.TryParse(rest, out var ms) || ms < 0)
                    {
                        throw new PhoneException("usage: wait MS");
                    }
                    Thread.Sleep(ms);
                    WaitIdle();
                    break;
                case "screen":
                    break;
                default:
                    UiStep(() => Execute(verb, rest));
                    WaitIdle();
                    break;
            }
            if (Crash == null && activity.IsFinishing)
            {
                CheckLeft();
                return Screen();
            }
            CheckState();
            return Screen();
        }

        /// <summary>Runs a step of the user's on the UI thread; an app exception there is a crash.</summary>
        void UiStep(Action action)
        {
            PhoneException refused = null;
            Invoke(() =>
            {
                try
                {
                    action();
                }
                catch (PhoneException e)
                {
                    refused = e;
                }
                catch (Exception e)
                {
                    OnCrash(e);
                }
            });
            if (refused != null)
            {
                throw refused;
            }
        }

        /// <summary>Runs on the UI thread; a UI thread blocked for a minute is an ANR (the app is not responding).</summary>
        void Invoke(Action action)
        {
            try
            {
                // Android reports an input ANR after about five seconds without a response. Here
                // the UI thread may stay blocked for a full minute before the app counts as not
                // responding.
                looper.Invoke(action, 60000);
            }
            catch (TimeoutException)
            {
                OnCrash(new TimeoutException("ANR: the UI thread has been blocked for 60 s."));
                throw new PhoneException("The app is not responding (its UI thread is blocked).");
            }
        }

        void CheckState()
        {
            if (Crash != null)
            {
                throw new PhoneException("The app has crashed: " + Crash.GetType().Name + ": " + Crash.Message);
            }
            CheckLeft();
            if (!IsRunning || HasLeft)
            {
                throw new PhoneException(HasLeft ? "The app has left." : "The phone is not running.");
            }
        }

        void CheckLeft()
        {
            if (activity != null && activity.IsFinishing && !HasLeft)
            {
                HasLeft = true;
                Write(LogPriority.Info, "Device", "The app has left (its activity finished).");
            }
        }

        /// <summary>Waits until the UI thread has nothing queued, no awaited timer is due, no HTTP request or page load
        /// is in flight, and no animation or async void handler runs (these two at most 3 s; handlers not while an alert
        /// waits for the user), within the idle timeout.</summary>
        public void WaitIdle(int? timeoutMs = null)
        {
            if (looper == null)
            {
                return;
            }
            int timeout = timeoutMs ?? options.IdleTimeoutMs;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            int quiet = 0;
            while (watch.ElapsedMilliseconds < timeout && Crash == null && looper.Thread.IsAlive)
            {
                long left = timeout - watch.ElapsedMilliseconds;
                bool idle = looper.IsIdle(left) && Http.InFlight == 0 && looper.BusyCount == 0
                    && ((!looper.Animating && (looper.PendingOperations <= 0 || dialogs.Count > 0)) || watch.ElapsedMilliseconds > 3000);
                if (idle && ++quiet >= 3)
                {
                    int attached = 0;
                    try
                    {
                        looper.Invoke(() => attached = AttachRenderers(), 60000);
                    }
                    catch (Exception e)
                    {
                        OnCrash(e);
                    }
                    if (attached == 0)
                    {
                        return;
                    }
                    quiet = 0;
                }
                else if (!idle)
                {
                    quiet = 0;
                }
                Thread.Sleep(15);
            }
            if (Crash == null && looper.Thread.IsAlive)
            {
                Write(LogPriority.Warn, "Device", $"The UI was still busy after {timeout} ms (HTTP in flight: {Http.InFlight}, page loads: {looper.BusyCount}, animating: {looper.Animating}, async handlers: {looper.PendingOperations}).");
            }
        }

        /// <summary>
        /// Unlike closing an app on a device, this quits the looper without running the activity's
        /// pause, stop or destroy callbacks. The only thing it removes first is any open popup.
        /// </summary>
        public void Stop()
        {
            if (looper != null)
            {
                try
                {
                    looper.Invoke(() =>
                    {
                        foreach (var popup in PopupNavigation.Instance.PopupStack.Reverse().ToList())
                        {
                            try
                            {
                                PopupNavigation.Instance.RemovePageAsync(popup, false);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }, 5000);
                }
                catch (Exception)
                {
                }
                looper.Quit();
                looper = null;
            }
            if (IsRunning)
            {
                Write(LogPriority.Info, "Device", "Phone stopped.");
                CultureInfo.DefaultThreadCurrentCulture = oldCulture;
                CultureInfo.DefaultThreadCurrentUICulture = oldUiCulture;
            }
            IsRunning = false;
            AndroidLog.Written -= OnLog;
            dialogs.Clear();
            ResetStatics();
            lock (phoneLock)
            {
                if (current == this)
                {
                    current = null;
                }
            }
        }

        void OpenDialog(object args)
        {
            if (looper.IsCurrentThread)
            {
                // Alerts, action sheets and prompts never become native dialogs. Each one is
                // queued in dialogs and waits there until the user sends answer or back.
                dialogs.Add(new Dialog(args));
            }
            else
            {
                looper.Post(() => dialogs.Add(new Dialog(args)));
            }
        }

        /// <summary>
        /// A real app process dies on an uncaught exception. Here only the first exception is kept,
        /// the phone stays up, and CheckState refuses every later command.
        /// </summary>
        void OnCrash(Exception e)
        {
            if (Crash == null)
            {
                Crash = e;
                Write(LogPriority.Error, "AndroidRuntime", "FATAL EXCEPTION: main\n" + e);
            }
        }

        void OnLog(LogPriority priority, string tag, string message)
        {
            // Logcat keeps debug and verbose lines, but only Info and above are kept in Log here.
            // Lower priorities reach stderr only when EchoLog and Verbose are both set.
            if (priority >= LogPriority.Info)
            {
                lock (log)
                {
                    log.Add($"{priority.ToString()[0]}/{tag}: {message}");
                }
            }
            if (options.EchoLog && (priority >= LogPriority.Info || options.Verbose))
            {
                Console.Error.WriteLine($"log {priority.ToString()[0]}/{tag}: {message}");
            }
        }

        static void Write(LogPriority priority, string tag, string message) => AndroidLog.WriteLine(priority, tag, message);

        /// <summary>Xamarin.Forms and the plugins keep process-wide state: a new phone starts without the last one's.</summary>
        static void ResetStatics()
        {
            FormsApplication.ClearCurrent();
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(null, null);
            ClearEvents(Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current);
        }

        static void ClearEvents(object target)
        {
            for (var type = target.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType) || field.Name == "<Token>k__BackingField")
                    {
                        field.SetValue(target, null);
                    }
                }
            }
        }

        static readonly Dictionary<string, Assembly> loaded = new Dictionary<string, Assembly>();
        static readonly List<string> probeFolders = new List<string>();

        static Assembly LoadApp(string path)
        {
            path = Path.GetFullPath(path);
            if (!File.Exists(path))
            {
                throw new PhoneException("No app at " + path + " (use --app PATH or MELLATEC_APP).");
            }
            lock (loaded)
            {
                if (loaded.TryGetValue(path, out var known))
                {
                    return known;
                }
                if (probeFolders.Count == 0)
                {
                    AssemblyLoadContext.Default.Resolving += (context, name) =>
                    {
                        foreach (var folder in probeFolders)
                        {
                            var candidate = Path.Combine(folder, name.Name + ".dll");
                            if (File.Exists(candidate))
                            {
                                return context.LoadFromAssemblyPath(candidate);
                            }
                        }
                        return packageAssemblies.TryGetValue(name.Name, out var package) ? context.LoadFromAssemblyPath(package) : null;
                    };
                }
                probeFolders.Add(Path.GetDirectoryName(path));
                ReadPackageAssemblies(Path.ChangeExtension(path, ".deps.json"));
                var name = AssemblyName.GetAssemblyName(path);
                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.GetName().Name == name.Name)
                    ?? (string.Equals(Path.GetDirectoryName(path), Path.GetFullPath(AppContext.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar), StringComparison.Ordinal)
                        ? Assembly.Load(name) : Assembly.LoadFrom(path));
                loaded[path] = assembly;
                return assembly;
            }
        }

        static readonly Dictionary<string, string> packageAssemblies = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>A head built as a library does not copy its packages: find them in the NuGet folder its deps.json names.</summary>
        static void ReadPackageAssemblies(string depsFile)
        {
            if (!File.Exists(depsFile))
            {
                return;
            }
            var root = Environment.GetEnvironmentVariable("NUGET_PACKAGES")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages");
            using (var doc = System.Text.Json.JsonDocument.Parse(File.ReadAllText(depsFile)))
            {
                var libraries = doc.RootElement.GetProperty("libraries");
                foreach (var target in doc.RootElement.GetProperty("targets").EnumerateObject())
                {
                    foreach (var lib in target.Value.EnumerateObject())
                    {
                        if (!lib.Value.TryGetProperty("runtime", out var runtime) || !libraries.TryGetProperty(lib.Name, out var info)
                            || info.GetProperty("type").GetString() != "package" || !info.TryGetProperty("path", out var libPath))
                        {
                            continue;
                        }
                        foreach (var asset in runtime.EnumerateObject())
                        {
                            var full = Path.Combine(root, libPath.GetString(), asset.Name);
                            if (File.Exists(full))
                            {
                                packageAssemblies[Path.GetFileNameWithoutExtension(full)] = full;
                            }
                        }
                    }
                }
            }
        }

        static Type FindLauncher(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            var launcher = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract
                && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return launcher ?? throw new PhoneException("No activity with [Activity(MainLauncher = true)] in " + assembly.GetName().Name);
        }
    }
}
