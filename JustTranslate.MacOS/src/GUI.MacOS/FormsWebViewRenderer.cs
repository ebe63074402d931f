/*
 * Shows a FormsWebView in a native WKWebView and links them both ways. OnElementChanged builds the
 * web view once with a message handler and a csharp() script, then wires the element's injection
 * hook. Load chooses the loading method by ContentType and reruns when Source changes. Page
 * messages and finished navigations are passed to the element.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Foundation;
using GUI.Controls;
using GUI.Enumerations;
using WebKit;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.MacOS;

namespace GUI.MacOS
{
    /// <summary>
    /// Renders a FormsWebView with a WKWebView. The page posts its calls to the "invokeAction" script message
    /// handler through the csharp() function injected before its own scripts.
    /// </summary>
    public class FormsWebViewRenderer : ViewRenderer<FormsWebView, WKWebView>, IWKScriptMessageHandler
    {
        const string InvokeAction = "invokeAction";
        /// <summary>
        /// The handler name in this script must equal InvokeAction, or posts from csharp() reach no
        /// handler.
        /// </summary>
        const string CSharpFunction = "function csharp(data){window.webkit.messageHandlers.invokeAction.postMessage(data);}";

        public static void Initialize() => Registrar.Registered.Register(typeof(FormsWebView), typeof(FormsWebViewRenderer));

        class NavigationDelegate : WKNavigationDelegate
        {
            readonly FormsWebViewRenderer _renderer;

            public NavigationDelegate(FormsWebViewRenderer renderer) { _renderer = renderer; }

            public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation) => _renderer.Element?.HandleContentLoaded();
        }

        protected override void OnElementChanged(ElementChangedEventArgs<FormsWebView> e)
        {
            base.OnElementChanged(e);
            // Unhooks the old element so it no longer runs script in this web view.
            if (e.OldElement != null)
                e.OldElement.OnJavascriptInjectionRequest = null;
            if (e.NewElement == null)
                return;
            if (Control == null)
            {
                var configuration = new WKWebViewConfiguration();
                configuration.UserContentController.AddScriptMessageHandler(this, InvokeAction);
                // The script is injected at document start in every frame, so csharp() exists
                // before any page script runs.
                configuration.UserContentController.AddUserScript(new WKUserScript(new NSString(CSharpFunction), WKUserScriptInjectionTime.AtDocumentStart, false));
                SetNativeControl(new WKWebView(Frame, configuration) { NavigationDelegate = new NavigationDelegate(this) });
            }
            e.NewElement.OnJavascriptInjectionRequest = InjectJavascriptAsync;
            // Loads the new element's current Source right away, since no Source change will be
            // raised for it.
            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == FormsWebView.SourceProperty.PropertyName)
                Load();
        }

        void Load()
        {
            var source = Element?.Source;
            if (Control == null || string.IsNullOrEmpty(source))
                return;
            switch (Element.ContentType)
            {
                case WebViewContentType.Internet:
                    Control.LoadRequest(new NSUrlRequest(new NSUrl(source)));
                    break;
                case WebViewContentType.LocalFile:
                    // A LocalFile path is relative to the app's base directory, and the file's
                    // folder is granted read access. For example, "web/index.html" may load its
                    // siblings in "web".
                    var path = Path.Combine(AppContext.BaseDirectory, source);
                    Control.LoadFileUrl(NSUrl.FromFilename(path), NSUrl.FromFilename(Path.GetDirectoryName(path)));
                    break;
                default:
                    var baseUrl = Element.BaseUrl;
                    // Any other content type loads Source as HTML text. A BaseUrl containing "://"
                    // is used as a URL, anything else as a file path, and an empty one gives no
                    // base.
                    Control.LoadHtmlString(source, string.IsNullOrEmpty(baseUrl) ? null : baseUrl.Contains("://") ? new NSUrl(baseUrl) : NSUrl.FromFilename(baseUrl));
                    break;
            }
        }

        async Task<string> InjectJavascriptAsync(string js)
        {
            if (Control == null)
                return null;
            try
            {
                // The result is converted with ToString, or null when the script returns nothing.
                // A script error is logged and also gives null.
                return (await Control.EvaluateJavaScriptAsync(js))?.ToString();
            }
            catch (WKJavaScriptException e)
            {
                Console.Error.WriteLine("[webview] script error: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The message body arrives as an NSObject and is passed on in its string form.
        /// </summary>
        public void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message) =>
            Element?.HandleScriptReceived(message.Body?.ToString());
    }
}
