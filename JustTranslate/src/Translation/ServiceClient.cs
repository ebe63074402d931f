/*
 * Builds an HTML form in an AngleSharp browsing context that posts a "task" value and an XML
 * payload to a fixed service URL, then turns that form into a request. CreateFormDocument must run
 * first to create the document holding the form. CreateRequest then fills the form's serviceXML
 * input with an XML document from CreateRequestXML, which holds the default parameters plus any
 * given ones, and returns the form's submission. The XML is a root element with one child element
 * per parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using AngleSharp;
using AngleSharp.Io;
using AngleSharp.Html.Dom;
using AngleSharp.Dom;
using AngleSharp.Xml.Dom;
using AngleSharp.Xml.Parser;

namespace JustTranslate.Translation
{
    class ServiceClient
    {
        // Requests documents.
        protected Task<IDocument> CreateFormDocument(string task)
        {
            // Each call creates its own browsing context, so documents share no state.
            return Task.Run(async () =>
            {
                string serviceURL = "http://services.example/services/services.php";

                // Configuration and context for requesting documents.
                var config = Configuration.Default.WithDefaultLoader().With(new FixedEncodingProvider());
                var context = BrowsingContext.New(config);

                // The new document starts empty, and the form is appended to its body.
                var document = await context.OpenNewAsync();

                // Add form elements.
                var form = document.Body.AppendElement(document.CreateElement<IHtmlFormElement>());
                form.Method = "POST";
                form.Action = serviceURL;

                var taskinput = form.AppendElement(document.CreateElement<IHtmlInputElement>());
                taskinput.Name = "task";
                taskinput.Value = task;

                //Setup the XML data in the form as well
                var serviceXMLInput = form.AppendElement(document.CreateElement<IHtmlInputElement>());
                serviceXMLInput.Name = "serviceXML";
                // CreateRequest replaces this value before the form is submitted.
                serviceXMLInput.Value = "<xml></xml>";

                return document;
            });
        }

        // XML file related:
        protected void AddRequestParameter(IXmlDocument doc, string key, string value)
        {
            var root = doc.DocumentElement;
            var newnode = doc.CreateElement(key);

            // Setting TextContent stores the value as text, so markup characters in it are escaped
            // when serialized, not parsed. The key becomes the element name.
            newnode.TextContent = value;
            root.AppendElement(newnode);
        }

        protected IXmlDocument CreateRequestXML()
        {
            string xml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<xml></xml>";

            IXmlDocument doc = new XmlParser().ParseDocument(xml);

            //Add default parameters here:
            AddRequestParameter(doc, "service_id", "YOUR-SERVICE-ID");
            AddRequestParameter(doc, "application", GUI.Services.AppInfo.AppInfo.ProductName);
            AddRequestParameter(doc, "version", GUI.Services.AppInfo.AppInfo.VersionString);

            return doc;
        }

        /// <summary>
        /// Defaults come first, then the parameters in dictionary order. A key equal to a default
        /// name adds a second element rather than replacing it. For example, {"text":"hi"} gives
        /// service_id, application, version, text.
        /// </summary>
        protected IXmlDocument CreateRequestXML(Dictionary<string, string> parameters)
        {
            IXmlDocument doc = CreateRequestXML();
            var root = doc.DocumentElement;

            //append to default:
            foreach (var parameter in parameters)
            {
                AddRequestParameter(doc, parameter.Key, parameter.Value);
            }
            return doc;
        }

        // Form elements related
        protected DocumentRequest CreateRequest(IDocument doc)
        {
            // Expects a document from CreateFormDocument: its first form must contain an input
            // named serviceXML.
            var form = doc.Forms[0];

            var xmlElement = form.Elements["serviceXML"] as IHtmlInputElement;
            var xml = CreateRequestXML();

            xmlElement.Value = xml.ToHtml();
            // Builds the POST request from the form's current field values without navigating.
            return form.GetSubmission();
        }

        protected DocumentRequest CreateRequest(IDocument doc, Dictionary<string, string> parameters)
        {
            var form = doc.Forms[0];

            var xmlElement = form.Elements["serviceXML"] as IHtmlInputElement;
            IXmlDocument xml = CreateRequestXML(parameters);

            xmlElement.Value = xml.ToHtml();
            return form.GetSubmission();
        }
    }
}
