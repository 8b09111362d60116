// Stand-in for the renderer base classes of Xamarin.Forms.Platform.Android: WebViewRenderer shows a Forms WebView
// in an Android WebView and turns its loads into the Forms Navigating/Navigated events.
using System;
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms;
using AWebView = Android.Webkit.WebView;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            return new global::Android.Graphics.Color((byte)(self.R * 255), (byte)(self.G * 255), (byte)(self.B * 255), (byte)(self.A * 255));
        }
    }

    /// <summary>
    /// Unlike the real renderer, which derives from ViewRenderer and is itself an Android view,
    /// this class is a plain object holding the Android WebView in Control.
    /// </summary>
    public class WebViewRenderer : IRegisterable, IWebViewDelegate
    {
        public WebViewRenderer(Context context)
        {
            Context = context;
        }

        protected Context Context { get; }
        public WebView Element { get; private set; }
        public AWebView Control { get; private set; }

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChanged;
                old.ReloadRequested -= OnReloadRequested;
            }
            Element = (WebView)element;
            if (Control == null && Element != null)
            {
                Control = new AWebView(Context);
                Control.SetWebViewClient(new FormsWebViewClient(this));
            }
            OnElementChanged(new ElementChangedEventArgs<WebView>(old, Element));
            if (Element != null)
            {
                Element.PropertyChanged += OnElementPropertyChanged;
                Element.ReloadRequested += OnReloadRequested;
                Load();
            }
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<WebView> e) { }

        public void LoadUrl(string url)
        {
            if (!SendNavigating(url))
            {
                Control.LoadUrl(url);
            }
        }

        public void LoadHtml(string html, string baseUrl)
        {
            Control.LoadDataWithBaseURL(baseUrl, html, "text/html", "UTF-8", null);
        }

        void Load() => Element?.Source?.Load(this);

        void OnReloadRequested(object sender, EventArgs e) => Load();

        void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
            {
                Load();
            }
        }

        bool SendNavigating(string url)
        {
            // Always NewPage here, while the real renderer reports Back, Forward or Refresh for
            // those navigations.
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            Element?.SendNavigating(args);
            return args.Cancel;
        }

        void SendNavigated(string url, WebNavigationResult result)
        {
            Element?.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, result));
        }

        sealed class FormsWebViewClient : global::Android.Webkit.WebViewClient
        {
            readonly WebViewRenderer renderer;

            public FormsWebViewClient(WebViewRenderer renderer)
            {
                this.renderer = renderer;
            }

            public override bool ShouldOverrideUrlLoading(AWebView view, string url) => renderer.SendNavigating(url);
            public override void OnPageFinished(AWebView view, string url) => renderer.SendNavigated(url, WebNavigationResult.Success);
            public override void OnReceivedError(AWebView view, string description, string failingUrl) => renderer.SendNavigated(failingUrl, WebNavigationResult.Failure);
        }
    }
}
