/*
 * Sends text to a mobile translate web page through AngleSharp and reads back the translation. A
 * caller first opens a connection, which loads the page for the model's language pair and, in the
 * string-domain overload, sets Status. TranslateTextAsync then turns the model's TextDocument into
 * HTML paragraphs. It fills the first form's "q" input, posts it and returns the text of the first
 * "t0" element. SubscriptionClient decides how many characters may be sent, and a shortened
 * request raises SubscriptionContingentExceeded on the main thread.
 */
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using AngleSharp.Io;
using System;
using System.Linq;
using System.Net;
using Plugin.Connectivity;
using JustTranslate.ViewModels;
using System.Threading.Tasks;

namespace JustTranslate.Translation
{
    /// <summary>
    /// A client which makes requests to the Google Translate website and returns a <see cref="Task{String}" />.
    /// </summary>
    internal class TranslationClient
    {
        /// <summary>
        /// TranslateTextAsync submits only while this is Success, which the string-domain
        /// OpenConnectionAsync and CheckInternetStatus can set.
        /// </summary>
        public TranslationClientStatus Status { get; private set; }

        /// <summary>
        /// Gets the the base URL used for all translate requests.
        /// </summary>
        Url _url;
        string _Domain;

        public event EventHandler<TranslationClientExceededEventArgs> SubscriptionContingentExceeded;

        public TranslationClient()
        {
            Status = TranslationClientStatus.Unknown;
        }

        public TranslationClient(string domain)
        {
            _Domain = domain;
            // The domain is appended directly after "translate", so it must start with a dot for
            // the host to be valid.
            _url = new Url(string.Format("https://translate{0}/m", domain));
        }

        string LocalLanguage()
        {
            return GUI.Services.I18n.I18nManager.Current.GetDefaultLanguage();
        }

        /// <summary>
        /// Writes its query into the shared _url built by the domain constructor, and leaves Status
        /// untouched.
        /// </summary>
        public Task<TranslationConnection> OpenConnectionAsync(WorkBenchPageModel model)
        {
            return Task.Run(async () =>
            {
                var context = BrowsingContext.New(AngleSharp.Configuration.Default.WithDefaultLoader());

                // hl comes from the app's default UI language; sl and tl are the model's source
                // and target languages.
                _url.Query = string.Format("hl={0}&ie=UTF-8&oe=UTF-8&prev=_m&sl={1}&tl={2}", LocalLanguage(), model.SourceLanguage, model.TargetLanguage);

                TranslationConnection connection = new TranslationConnection();
                connection.model = model;

                connection.document = await context.OpenAsync(_url);
                return connection;
            });

        }

        public Task<TranslationConnection> OpenConnectionAsync(string domain, ITranslationModel model)
        {
            this._Domain = domain;

            return Task.Run(async () =>
            {
                var context = BrowsingContext.New(AngleSharp.Configuration.Default.WithDefaultLoader());

                string uri = string.Format("https://translate{0}/m?hl={1}&ie=UTF-8&oe=UTF-8&prev=_m&sl={2}&tl={3}",
                    domain,  // contain a dot at the begin
                    LocalLanguage(),
                    model.SourceLanguage,
                    model.TargetLanguage
                    );

                TranslationConnection connection = new TranslationConnection();
                connection.model = model;
                connection.document = await context.OpenAsync(new Url(uri));
                // A non-OK page status sets ServiceUnreachable, so a later TranslateTextAsync on
                // this client returns "" without posting.
                if (connection.document.StatusCode != HttpStatusCode.OK)
                    Status = TranslationClientStatus.ServiceUnreachable;
                else
                    Status = TranslationClientStatus.Success;
                return connection;
            });
        }

        string ExtractTranslation(IDocument resultDoc)
        {
            var trans = "";
            // Only the first matching element is read; with no match the result is an empty
            // string.
            var element = resultDoc.GetElementsByClassName("t0");
            if (element.Count() > 0)
                trans = GUI.Utilities.HtmlToText.ConvertHtml(element[0].TextContent);

            return trans.Trim();
        }

        string TransformDocument(TextDocument doc)
        {
            // Each paragraph becomes its own HTML-encoded p with a trailing br, so paragraphs "a"
            // and "b<c" give <p></p><p>a<br></p><p>b&lt;c<br></p>.
            var html = "<p></p>"; // start the text transmittion with an empty paragraph

            foreach (var paragraph in doc)
            {
                html += "<p>" + WebUtility.HtmlEncode(paragraph.Text) + "<br></p>";
            }
            return html;
        }

        void ContingentExceeded(int originalLength, int length, bool isDemo)
        {
            // Posted to the main thread so UI handlers can react; it runs later, after the caller
            // has moved on.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                var eventArgs = new TranslationClientExceededEventArgs();
                eventArgs.IsDemo = isDemo;
                eventArgs.OriginalLength = originalLength;
                eventArgs.Length = length;
                SubscriptionContingentExceeded?.Invoke(this, eventArgs);
            });
        }

        public Task<string> TranslateTextAsync(TranslationConnection connection)
        {
            return Task.Run(async () =>
            {
                if (Status == TranslationClientStatus.Success)
                {
                    ITranslationModel model = connection.model;
                    TextDocument doc = model.SourceDocument;

                    var html = TransformDocument(doc);

                    // The limit is applied to the HTML length, so tags and encoded entities count
                    // toward it.
                    var length = await SubscriptionClient.Current.AddTranslationTransactionAsync(model.SourceLanguage, model.TargetLanguage, html.Length);
                    // A negative allowance sends nothing, raises the event and falls through to
                    // return "".
                    if (length >= 0)
                    {
                        // A page without a form sets ServiceRefused, which blocks further calls
                        // until a connection is reopened or the status is reset.
                        if (connection.document.Forms.Length > 0)
                        {
                            var form = connection.document.Forms[0];

                            var aQuery = form.Elements["q"] as AngleSharp.Html.Dom.IHtmlInputElement;
                            // With html of 5000 characters and an allowance of 1000, the first
                            // 1000 are sent and the event reports 5000 and 1000.
                            if (length < html.Length)
                            {
                                aQuery.Value = html.Substring(0, length);
                                ContingentExceeded(html.Length, length, SubscriptionClient.Current.IsDemo);
                            }
                            else
                            {
                                aQuery.Value = html;
                            }

                            // The form is always submitted as POST, whatever method the page
                            // declares.
                            form.Method = "POST";
                            var result = await form.SubmitAsync();

                            return ExtractTranslation(result);
                        }
                        else
                            Status = TranslationClientStatus.ServiceRefused;
                    }
                    else
                        ContingentExceeded(html.Length, length, SubscriptionClient.Current.IsDemo);
                    html = null;
                }

                return "";
            });
        }


        /// <summary>
        /// Resets Status to Success whenever a network is present, clearing an earlier
        /// ServiceUnreachable or ServiceRefused.
        /// </summary>
        public async Task<TranslationClientStatus> CheckInternetStatus()
        {
            Status = TranslationClientStatus.Success;
            if (!CrossConnectivity.Current.IsConnected)
                Status = TranslationClientStatus.NoConnection;

            return await Task.FromResult(Status);
        }

    }

}
