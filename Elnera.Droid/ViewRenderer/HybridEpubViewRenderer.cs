using Android.Content;
using Android.Webkit;
using Elnera.Droid;
using Elnera.Droid.ViewRenderer;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(Elnera.CustomControls.HybridEpubView), typeof(HybridEpubViewRenderer))]
namespace Elnera.Droid.ViewRenderer
{
    /// <summary>
    /// Shows a HybridEpubView as an Android WebView that runs the epub.js reader from the app
    /// assets and passes it the path of a book file on the device.
    /// </summary>
    public class HybridEpubViewRenderer : ViewRenderer<Elnera.CustomControls.HybridEpubView, WebView>
    {
        public Func<string, System.Threading.Tasks.Task<string>> EvaluateJavascript { get; set; }

        public HybridEpubViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Creates the WebView on first use, detaches the old element, then works out the book path
        /// for the new element and loads either the reader page or the missing-file page.
        /// </summary>
        protected async override void OnElementChanged(ElementChangedEventArgs<Elnera.CustomControls.HybridEpubView> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                // The native WebView is built only when none exists yet, so later element swaps
                // keep the same control and its settings.
                var webView = new WebView(Xamarin.Forms.Forms.Context);
                webView.Settings.DomStorageEnabled = true;
                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.AllowContentAccess = true;
                webView.Settings.AllowFileAccess = true;
                webView.Settings.AllowFileAccessFromFileURLs = true;
                webView.Settings.AllowUniversalAccessFromFileURLs = false;
                SetNativeControl(webView);
            }

            if (e.OldElement != null)
            {
                // The "jsBridge" interface is removed and the old element cleaned up before the
                // new element is wired in.
                Control.RemoveJavascriptInterface("jsBridge");
                e.OldElement.Cleanup();
            }

            if (e.NewElement != null)
            {
                string path = string.Empty;
                // Uri is a file name inside BookFolder under the ISaveAndLoad root; for example,
                // root "/r" and Uri "b.zip" give "/r/BookFolder/b.zip".
                var uri = Element.Uri;
                if (!string.IsNullOrEmpty(uri))
                {
                    var extension = System.IO.Path.GetExtension(uri);

                    var directoryPath =
                        Xamarin.Forms.DependencyService.Get<ISaveAndLoad>().GetRootPath();
                    var bookFolderPath = directoryPath + "/BookFolder/";
                    var bookFilePath = bookFolderPath + uri;
                    // The check is case-sensitive, so ".ZIP" takes the else branch and the file is
                    // used as it is; "/r/BookFolder/b.zip" becomes "/r/BookFolder/b.epub".
                    if (extension.Equals(".zip"))
                    {

                        path = System.IO.Path.ChangeExtension(bookFilePath, ".epub");
                        try
                        {
                            // An old .epub is deleted only while the .zip is still there, which
                            // keeps Move from hitting an existing target; if the .zip is gone,
                            // Move throws and the catch keeps the .epub from an earlier open.
                            if (System.IO.File.Exists(bookFilePath) && System.IO.File.Exists(path))
                            {
                                System.IO.File.Delete(path);
                            }
                            
                            System.IO.File.Move(bookFilePath, path);
                        }
                        catch (System.Exception)
                        {
                            // Any failure that leaves no .epub on disk clears the path, which
                            // selects the missing-file page.
                            if (!System.IO.File.Exists(path))
                                path = string.Empty;
                        }
                    }
                    else
                    {
                        path = bookFilePath;
                    }
                }

                if(string.IsNullOrEmpty(path))
                    Control.LoadUrl("file:///android_asset/epub.js-master/reader/indexfilemissing.html");
                else
                {
                    Control.LoadUrl("file:///android_asset/epub.js-master/reader/index.html");
                    var metrics = Resources.DisplayMetrics;
                    // The screen height is turned into dp and used as the CSS pixel height of the
                    // 'main' element; for example, 1920 px at density 3 gives 640.
                    var pixelHeight = ConvertPixelsToDp(metrics.HeightPixels);

                    string JavaScriptFunctionForHeight = "function SetHeight(){" + "document.getElementById('main').style.height = \"" 
                        + pixelHeight + "px\";}";

                    // The path goes into a single-quoted JavaScript literal, so it is escaped
                    // first.
                    string JavaScriptFunction = "function invokeCSharpAction(){LoadEpub('" + ToJavaScriptString(path) + "')}";

                    var reset = new System.Threading.ManualResetEvent(false);
                    string response = "";
                    // The page loads after this returns: its functions are defined once it has finished.
                    Control.SetWebViewClient(new PageFinishedCallback(() =>
                    {
                        // Both scripts only declare the functions invokeCSharpAction and
                        // SetHeight; this runs after every page finishes loading, so each
                        // navigation declares them again.
                        Control?.EvaluateJavascript(JavaScriptFunction, new JavascriptCallback(r =>
                        {
                            response = r;
                            reset.Set();
                        }));
                        Control?.EvaluateJavascript(JavaScriptFunctionForHeight, new JavascriptCallback(r =>
                        {
                            response = r;
                            reset.Set();
                        }));
                    }));
                }
            }
        }

        private static string ToJavaScriptString(string value)
        {
            var builder = new System.Text.StringBuilder(value.Length);
            foreach (var c in value)
            {
                if ((c < 128 && char.IsLetterOrDigit(c)) || c == '/' || c == '.' || c == '_' || c == '-' || c == ' ')
                    builder.Append(c);
                else
                    builder.AppendFormat("\\u{0:x4}", (int)c);
            }
            return builder.ToString();
        }

        int ConvertPixelsToDp(float pixelValue)
        {
            // The cast cuts off the fraction, so 1000 px at density 2.625 gives 380.
            return (int)(pixelValue / Resources.DisplayMetrics.Density);
        }

        void InjectJS(string script)
        {
            if (Control != null)
            {
                // Runs the script by loading a javascript: URL in the current page.
                Control.LoadUrl(string.Format("javascript: {0}", script));
            }
        }
    }

    /// <summary>
    /// Calls the given action from every OnPageFinished the WebView reports.
    /// </summary>
    class PageFinishedCallback : WebViewClient
    {
        private Action _callback;

        public PageFinishedCallback(Action callback)
        {
            _callback = callback;
        }

        public override void OnPageFinished(WebView view, string url)
        {
            _callback?.Invoke();
        }
    }

    class JavascriptCallback : Java.Lang.Object, IValueCallback
    {
        private Action<string> _callback;

        public JavascriptCallback(Action<string> callback)
        {
            _callback = callback;
        }

        /// <summary>
        /// Convert.ToString turns a null result into an empty string and any other result into its
        /// Java toString text.
        /// </summary>
        public void OnReceiveValue(Java.Lang.Object value)
        {
            _callback?.Invoke(Convert.ToString(value));
        }
    }
}
