using System.Threading.Tasks;
using AppKit;
using GUI.Controls;
using GUI.MacOS;
using GUI.Printing;
using WebKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: Dependency(typeof(PrintService))]

namespace GUI.MacOS
{
    /// <summary>Prints the page of the print container's web view with the shared print info.</summary>
    public class PrintService : IPrintService
    {
        PrintContainer _container;

        public void InitPrintService(PrintContainer container) => _container = container;

        public FormsWebView GetWebViewForPrinting() => _container?.WebView;

        public Task PrintAsync()
        {
            var webView = (Platform.GetRenderer(GetWebViewForPrinting()) as FormsWebViewRenderer)?.Control;
            webView?.GetPrintOperation(NSPrintInfo.SharedPrintInfo).RunOperation();
            return Task.CompletedTask;
        }
    }
}
