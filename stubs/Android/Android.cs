// Stand-in for Mono.Android and Java.Lang: the Android types that the head calls. The WebView has no
// browser engine; it prints each URL it loads, when the page has loaded (a moment later, as a page
// does, then its client hears of it), and each script it is asked to evaluate with the page it runs in.
using System;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; } = 720;
        public int HeightPixels { get; set; } = 1280;
        public float Density { get; set; } = 2f;
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Webkit
{
    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public class WebSettings
    {
        public bool DomStorageEnabled { get; set; }
        public bool JavaScriptEnabled { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    public class WebView : Java.Lang.Object
    {
        WebViewClient client;

        public WebView(Android.Content.Context context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>The page shown, in which scripts run; a new one replaces it once it has loaded.</summary>
        public string Url { get; private set; } = "about:blank";

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void LoadUrl(string url)
        {
            Console.WriteLine("[WebView] load " + url);
            System.Threading.Tasks.Task.Delay(100).ContinueWith(_ =>
            {
                Url = url;
                Console.WriteLine("[WebView] page finished " + url);
                client?.OnPageFinished(this, url);
            });
        }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Console.WriteLine("[WebView] evaluate in " + Url + ": " + script);
        }

        public void RemoveJavascriptInterface(string name)
        {
        }
    }
}
