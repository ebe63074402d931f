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

        /// <summary>The first editor's container serves all editors: a later one (a dialog's preview) may leave the screen.</summary>
        public void InitPrintService(PrintContainer container) => _container = _container ?? container;

        int _loads, _printed;

        public FormsWebView GetWebViewForPrinting()
        {
            if (_loads == 0 && _container != null)
            {
                _loads = 1;
                _container.WebView.OnContentLoaded += (sender, e) => _loads++;
            }
            return _container?.WebView;
        }

        /// <summary>Prints the page once per load, however many editors asked for it.</summary>
        public Task PrintAsync()
        {
            if (_printed == _loads)
                return Task.CompletedTask;
            _printed = _loads;
            var webView = (Platform.GetRenderer(GetWebViewForPrinting()) as FormsWebViewRenderer)?.Control;
            webView?.GetPrintOperation(NSPrintInfo.SharedPrintInfo).RunOperation();
            return Task.CompletedTask;
        }
    }
}
