/*
 * Builds a printable HTML document from calls made by page script, then loads it into a platform
 * web view whose content-loaded handler starts printing. NewDocument must come first: it starts
 * the document from Instance.Current.PrinterPage and opens a content div. After that, either
 * AddHtmlToken is called once per token and then DocumentCompleted, or CompleteDocument is called
 * once with the whole text. Each of those two closing methods writes the closing tags and sets the
 * web view's source. All methods share _documentBuilder and _webView. The web view is obtained
 * once, on the main thread, and reused for later documents.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GUI.Controls;
using GUI.Enumerations;
using GUI.Printing;
using PCLExt.FileStorage;
using PCLExt.FileStorage.Folders;
using Xamarin.Forms;

namespace TextEditor
{
    [HasWebCallbacks]
    public class PrintDelegate
    {
        private object thisLock = new object();
        
        StringBuilder _documentBuilder;
        FormsWebView _webView;

       
        /// <summary>
        /// Returns null before the first NewDocument; otherwise it returns the builder's current
        /// text, which is unfinished until a closing method has run.
        /// </summary>
        public string HTMLDocument
        {
            get
            {
                if (_documentBuilder == null)
                {
                    return null;
                }
                return _documentBuilder.ToString();
            }
        }

        [WebCallback]
        public async Task<object> NewDocument()
        {
            return await Task.Run(() =>
            {
                // Blocks until the print page build has finished; each call starts a new builder,
                // discarding any earlier document.
                _documentBuilder = new StringBuilder(Instance.Current.PrinterPage);
                
                _documentBuilder.AppendLine("<div id=\"content\" style='font-family: \"Courier New\", Courier, monospace;font-size:10pt;' class=\"cm-s-default\">");
                if (_webView == null)
                {
                    // BeginInvokeOnMainThread only queues the work, so this method can return "ok"
                    // before _webView has been assigned.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _webView = DependencyService.Get<IPrintService>().GetWebViewForPrinting();
                        _webView.OnContentLoaded += OnContentLoaded;
                        _webView.ContentType = WebViewContentType.Html;
                    });
                }
                else {
                    _webView.Source = "";
                }
                return "ok";
            });
        }

        [WebCallback]
        public async Task<object> AddHtmlToken(string base64, string css)
        {
            return await Task.Run(() =>
            {

                // Each token arrives as base64 of UTF-8 text. For example, a<b with css cm-keyword
                // becomes <span class="cm-keyword">a&lt;b</span>, while a token that is exactly a
                // newline becomes <br>.
                var data = Convert.FromBase64String(base64);
                var dataString = Encoding.UTF8.GetString(data, 0, data.Length);
                if (dataString == "\n")
                {
                    _documentBuilder.AppendLine("<br>");
                }
                else
                {
                    var text = WebUtility.HtmlEncode(dataString);
                    if (css != null)
                    {
                        _documentBuilder.Append($"<span class=\"{WebUtility.HtmlEncode(css)}\">{text}</span>");
                    }
                    else {
                        _documentBuilder.Append($"<span>{text}</span>");
                    }
                }
                return "ok";
    
            });
         }

        [WebCallback]
        public async Task<object> DocumentCompleted()
        {
            return await Task.Run(() =>
            {
                // Closes the content div opened by NewDocument, then the body and html elements.
                _documentBuilder.AppendLine("</div>");
                _documentBuilder.AppendLine("</body>");
                _documentBuilder.AppendLine("</html>");
               
                // Setting the source is queued to the main thread; once the content loads,
                // OnContentLoaded schedules the print.
                Device.BeginInvokeOnMainThread(() =>
                 {
                     _webView.Source = HTMLDocument;
                });
                return "ok";
            });
        }

        
        [WebCallback]
         public async Task<object> CompleteDocument(string base64)
         {
             return await Task.Run(() =>
             {
                 var tcs = new TaskCompletionSource<string>();
                 var bytes = Convert.FromBase64String(base64);
                 // The capture group makes Regex.Split keep the line breaks as elements. For
                 // example, ab, newline, newline, cd splits into ab, newline, empty, newline, cd;
                 // the breaks are skipped, and the empty piece becomes a blank row.
                 var lines = Regex.Split(Encoding.UTF8.GetString(bytes, 0, bytes.Length), "(\r\n|\n)");

                 foreach (var line in lines)
                 {
                     if (line == "\r\n") continue;
                     if (line == "\n") continue;
             
                     if (line == "")
                     {
                         // Empty lines, including the empty piece after text ending in a line
                         // break, become a non-breaking space so they still take up a row.
                         _documentBuilder.Append("<cr>&nbsp;</cr>");
                     }
                     else {

                         _documentBuilder.Append("<div class=\"cm-row\">");
                        
                         // Each leading char.IsSeparator character becomes its own cm-space span,
                         // so "  x" gives two spans followed by x. Tabs are not separators and
                         // stay in the encoded text.
                         var c = 0;
                         for (; c < line.Length; c++)
                         {
                             if (char.IsSeparator(line[c]))
                             {
                                 _documentBuilder.Append("<span class=\"cm-space\">&nbsp;</span>");
                             }
                             else {
                                 break;
                             }
                         }
                         _documentBuilder.Append(WebUtility.HtmlEncode(line.Remove(0, c)));
                         
                         _documentBuilder.AppendLine("</div>");
                     }
                 }


                 _documentBuilder.AppendLine("</div>");
                 _documentBuilder.AppendLine("</body>");
                 _documentBuilder.AppendLine("</html>");

                 // The background task blocks on tcs until the main thread has set the source, so
                 // this callback returns only after the web view has the document.
                 Device.BeginInvokeOnMainThread(() =>
                 {
                     _webView.Source = HTMLDocument;
                    tcs.SetResult("ok");
                });
                 return tcs.Task.Result;
                
             });

         }
      
        /// <summary>
        /// Waits 1500 ms on a one-shot timer, which returning false stops from repeating, and then
        /// starts PrintAsync without awaiting it.
        /// </summary>
        void OnContentLoaded(object sender, EventArgs e) {
            Device.BeginInvokeOnMainThread(() => {
                
                Device.StartTimer(TimeSpan.FromMilliseconds(1500), () => {
                    DependencyService.Get<IPrintService>().PrintAsync();
                    return false;
                });
            });
        }

        /// <summary>
        /// Only returns "ok"; the printing itself is started by OnContentLoaded.
        /// </summary>
        [WebCallback]
        public async Task<object> PrintDocument()
        {
            return await Task.Run(() =>
            {
                
                return "ok"; // completed normally
            }
            );
        }
    }
}
