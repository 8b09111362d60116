// Stand-in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android: Init wires the shared Xamarin.Forms to this
// "phone" (platform services on the UI looper, idiom, device info, system styles, properties store, renderer registry).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static Android.Content.Context Context { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            var looper = Looper.MainLooper;
            if (looper == null || !looper.IsCurrentThread)
            {
                throw new InvalidOperationException("Forms.Init must be called on the UI thread.");
            }
#pragma warning disable CS0618
            Context = activity;
#pragma warning restore CS0618
            foreach (var name in activity.GetType().Assembly.GetReferencedAssemblies())
            {
                try
                {
                    Assembly.Load(name);
                }
                catch (Exception)
                {
                }
            }
            Device.PlatformServices = new AndroidPlatformServices(activity, looper);
            var metrics = activity.Resources.DisplayMetrics;
            bool tablet = Math.Min(metrics.WidthPixels, metrics.HeightPixels) / metrics.Density >= 600;
            Device.SetIdiom(tablet ? TargetIdiom.Tablet : TargetIdiom.Phone);
            Device.Info = new AndroidDeviceInfo(activity);
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResourcesProvider>();
            DependencyService.Register<IDeserializer, AndroidDeserializer>();
            Internals.Log.Listeners.Clear();
            Internals.Log.Listeners.Add(new DelegateLogListener((category, message) => Android.Util.Log.Debug(category, message)));
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute), typeof(ExportImageSourceHandlerAttribute) });
            IsInitialized = true;
        }

        internal static string DataFolder()
        {
            // Xamarin.Forms.Forms has no such member: the folder comes from an environment
            // variable, or else a data folder beside the app's binaries, and it is created if
            // missing.
            var folder = Environment.GetEnvironmentVariable("MELLATEC_DATA_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(AppContext.BaseDirectory, "data");
            }
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportCellAttribute : HandlerAttribute
    {
        public ExportCellAttribute(Type handler, Type target) : base(handler, target) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportImageSourceHandlerAttribute : HandlerAttribute
    {
        public ExportImageSourceHandlerAttribute(Type handler, Type target) : base(handler, target) { }
    }
}
