using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(MellaTec.Droid.Renderers.CustomWebView.FormsWebViewRenderer))]

namespace MellaTec.Droid.Renderers.CustomWebView
{
    /// <summary>
    /// The renderer of every WebView. Each new Android web view is handed to OnControlChanged, so
    /// the app can set it up.
    /// </summary>
    public class FormsWebViewRenderer : WebViewRenderer
    {
        public delegate void ControlChangedHandler(object sender, Android.Webkit.WebView webView);

        public static event ControlChangedHandler OnControlChanged;

        public FormsWebViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Called at start-up so the renderer is kept and registered before any web view shows.
        /// </summary>
        public static void Initialize()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            if (Control != null && e.NewElement != null)
            {
                OnControlChanged?.Invoke(this, Control);
            }
        }
    }
}
