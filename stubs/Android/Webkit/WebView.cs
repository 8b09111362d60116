// Stand-in for Android.Webkit (Mono.Android): a web view that loads pages over HTTP and keeps their text,
// asking its WebViewClient before it follows a redirect or a link.
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Android.Content;
using Android.OS;

namespace Android.Webkit
{
    public class WebSettings
    {
        public enum PluginState
        {
            On,
            OnDemand,
            Off
        }

        PluginState pluginState = PluginState.Off;

        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;

        public void SetPluginState(PluginState state) => pluginState = state;
        public PluginState GetPluginState() => pluginState;
    }

    public class WebViewClient
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnPageStarted(WebView view, string url) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual void OnReceivedError(WebView view, string description, string failingUrl) { }
    }

    public class WebView
    {
        static readonly CookieContainer cookies = new CookieContainer();
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies })
        {
            Timeout = TimeSpan.FromSeconds(30)
        };
        WebViewClient client = new WebViewClient();
        int generation;

        public WebView(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Title { get; private set; }
        public string Html { get; private set; }
        public string Error { get; private set; }
        public bool IsLoading { get; private set; }

        public void SetWebViewClient(WebViewClient webViewClient) => client = webViewClient ?? new WebViewClient();

        public void LoadUrl(string url) => Load(url, false);

        /// <summary>The user follows a link (or types an address): the client is asked first.</summary>
        public void Navigate(string url) => Load(url, true);

        /// <summary>
        /// This stub ignores mimeType, encoding and historyUrl and raises only OnPageFinished,
        /// whereas Android also calls OnPageStarted for this load.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            generation++;
            Show(baseUrl ?? "about:blank", data, null);
            client.OnPageFinished(this, Url);
        }

        public void StopLoading()
        {
            generation++;
            SetLoading(false);
        }

        async void Load(string url, bool ask)
        {
            int gen = ++generation;
            if (ask && client.ShouldOverrideUrlLoading(this, url))
            {
                return;
            }
            SetLoading(true);
            Url = url;
            try
            {
                client.OnPageStarted(this, url);
                for (int hop = 0; hop < 20; hop++)
                {
                    // Only http and https load here. Android WebView also loads other schemes such
                    // as data: and about:blank, but this stub reports them as
                    // ERR_UNKNOWN_URL_SCHEME.
                    if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                    {
                        Fail(url, "net::ERR_UNKNOWN_URL_SCHEME");
                        return;
                    }
                    using (var response = await http.GetAsync(uri))
                    {
                        if (gen != generation)
                        {
                            return;
                        }
                        int code = (int)response.StatusCode;
                        if (code >= 300 && code < 400 && response.Headers.Location != null)
                        {
                            var location = response.Headers.Location;
                            var next = location.IsAbsoluteUri ? location.OriginalString : new Uri(uri, location).ToString();
                            if (client.ShouldOverrideUrlLoading(this, next))
                            {
                                SetLoading(false);
                                return;
                            }
                            url = next;
                            Url = url;
                            continue;
                        }
                        // The body is kept only as text: no scripts run and no images, styles or
                        // frames are fetched, unlike Android WebView.
                        var text = await response.Content.ReadAsStringAsync();
                        if (gen != generation)
                        {
                            return;
                        }
                        Show(url, text, response.IsSuccessStatusCode ? null : "HTTP " + code);
                        SetLoading(false);
                        client.OnPageFinished(this, url);
                        return;
                    }
                }
                Fail(url, "net::ERR_TOO_MANY_REDIRECTS");
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                if (gen == generation)
                {
                    // Every request failure or timeout is reported here as ERR_CONNECTION_REFUSED,
                    // whereas Android gives distinct errors, such as a timeout error.
                    Fail(url, "net::ERR_CONNECTION_REFUSED " + e.Message);
                }
            }
        }

        void Fail(string url, string error)
        {
            Show(url, null, error);
            SetLoading(false);
            client.OnReceivedError(this, error, url);
        }

        void Show(string url, string html, string error)
        {
            Url = url;
            Html = html;
            Error = error;
            var m = html == null ? null : Regex.Match(html, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Title = m != null && m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value.Trim()) : url;
        }

        void SetLoading(bool loading)
        {
            if (loading != IsLoading)
            {
                IsLoading = loading;
                Looper.MainLooper?.AddBusy(loading ? 1 : -1);
            }
        }
    }
}
