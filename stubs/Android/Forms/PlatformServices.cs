// Stand-in for the services Xamarin.Forms.Platform.Android gives the shared Xamarin.Forms: main-thread dispatch,
// timers and the animation ticker on the UI looper, named sizes, device info, system styles and the stores.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    sealed class AndroidPlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly Activity activity;
        readonly Looper looper;

        public AndroidPlatformServices(Activity activity, Looper looper)
        {
            this.activity = activity;
            this.looper = looper;
        }

        public bool IsInvokeRequired => !looper.IsCurrentThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always Light here; the platform reads the night-mode bits of the current configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => looper.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            long ms = (long)interval.TotalMilliseconds;
            void Tick()
            {
                if (callback())
                {
                    looper.PostDelayed(Tick, ms, false);
                }
            }
            looper.PostDelayed(Tick, ms, true);
        }

        public Ticker CreateTicker() => new LooperTicker(looper);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// useOldSizes is ignored and every size is fixed, whereas the platform service returns
        /// different values when useOldSizes is set.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Medium: return 16;
                case NamedSize.Large: return 20;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return typeof(Button).IsAssignableFrom(targetElementType) ? 14 : 16;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, a fixed value where the platform looks the name up
        /// among Android colours.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }

        /// <summary>
        /// A plain folder under the data folder is used in place of the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(Path.Combine(Forms.DataFolder(), "isolated"));

        /// <summary>
        /// Only writes a log line; the platform starts an Android VIEW intent for the URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => global::Android.Util.Log.Info("ActivityManager", "START intent VIEW " + uri);

        public void QuitApplication() => activity.Finish();

        /// <summary>
        /// Always Size.Zero here; the platform measures the element's native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);
    }

    sealed class LooperTicker : Ticker
    {
        readonly Looper looper;
        readonly Stopwatch watch = new Stopwatch();
        bool enabled;

        public LooperTicker(Looper looper)
        {
            this.looper = looper;
        }

        protected override void EnableTimer()
        {
            if (enabled)
            {
                return;
            }
            enabled = true;
            looper.AddAnimating(1);
            watch.Restart();
            looper.PostDelayed(Tick, 16, false);
        }

        protected override void DisableTimer()
        {
            if (enabled)
            {
                enabled = false;
                looper.AddAnimating(-1);
            }
        }

        void Tick()
        {
            if (!enabled)
            {
                return;
            }
            SendSignals((int)watch.ElapsedMilliseconds);
            watch.Restart();
            if (enabled)
            {
                looper.PostDelayed(Tick, 16, false);
            }
        }
    }

    sealed class AndroidDeviceInfo : DeviceInfo
    {
        readonly Activity activity;

        public AndroidDeviceInfo(Activity activity)
        {
            this.activity = activity;
            Update();
            activity.ConfigurationChanged += (s, e) => Update();
        }

        public override Size PixelScreenSize
        {
            get
            {
                var m = activity.Resources.DisplayMetrics;
                return new Size(m.WidthPixels, m.HeightPixels);
            }
        }

        public override Size ScaledScreenSize => new Size(PixelScreenSize.Width / ScalingFactor, PixelScreenSize.Height / ScalingFactor);
        public override double ScalingFactor => activity.Resources.DisplayMetrics.Density;

        void Update()
        {
            var m = activity.Resources.DisplayMetrics;
            CurrentOrientation = m.WidthPixels > m.HeightPixels ? DeviceOrientation.Landscape : DeviceOrientation.Portrait;
        }
    }

    sealed class AndroidSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            // Fixed sizes here, where the platform takes these styles from the theme's text
            // appearances.
            var dictionary = new ResourceDictionary();
            void Add(string key, double size, FontAttributes attributes = FontAttributes.None)
            {
                var style = new Style(typeof(Label));
                style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = size });
                style.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = attributes });
                dictionary[key] = style;
            }
            Add(Device.Styles.TitleStyleKey, 24, FontAttributes.Bold);
            Add(Device.Styles.SubtitleStyleKey, 16);
            Add(Device.Styles.BodyStyleKey, 14);
            Add(Device.Styles.CaptionStyleKey, 12);
            Add(Device.Styles.ListItemTextStyleKey, 16);
            Add(Device.Styles.ListItemDetailTextStyleKey, 14);
            return dictionary;
        }
    }

    /// <summary>Application.Properties, kept as JSON in the device's data folder.</summary>
    sealed class AndroidDeserializer : IDeserializer
    {
        static string StorePath => Path.Combine(Forms.DataFolder(), "PropertyStore.forms");

        /// <summary>
        /// Properties are kept as JSON with each value's type name, where the platform writes a
        /// DataContractSerializer file in isolated storage; a value whose type no longer resolves
        /// is dropped on load.
        /// </summary>
        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            var result = new Dictionary<string, object>();
            if (File.Exists(StorePath))
            {
                using (var doc = JsonDocument.Parse(File.ReadAllText(StorePath)))
                {
                    foreach (var p in doc.RootElement.EnumerateObject())
                    {
                        var type = Type.GetType(p.Value.GetProperty("type").GetString());
                        if (type != null)
                        {
                            result[p.Name] = JsonSerializer.Deserialize(p.Value.GetProperty("value").GetRawText(), type);
                        }
                    }
                }
            }
            return Task.FromResult<IDictionary<string, object>>(result);
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var data = properties.Where(p => p.Value != null)
                .ToDictionary(p => p.Key, p => new { type = p.Value.GetType().FullName, value = p.Value });
            File.WriteAllText(StorePath, JsonSerializer.Serialize(data));
            return Task.CompletedTask;
        }
    }

    sealed class FolderStorage : IIsolatedStorageFile
    {
        readonly string root;

        public FolderStorage(string root)
        {
            this.root = root;
            Directory.CreateDirectory(root);
        }

        string Full(string path) => Path.Combine(root, path.TrimStart('/', '\\'));

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }
}
