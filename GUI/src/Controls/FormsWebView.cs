using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GUI.Enumerations;
using GUI.Events;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace GUI.Controls
{
    /// <summary>
    /// A web view whose page can call back into C#: the platform renderer hands each message the page posts
    /// (an ActionEvent as JSON) to HandleScriptReceived, which calls the local callback of that name.
    /// </summary>
    public class FormsWebView : View
    {
        public static readonly BindableProperty ContentTypeProperty = BindableProperty.Create(nameof(ContentType), typeof(WebViewContentType), typeof(FormsWebView), WebViewContentType.Internet);
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(string), typeof(FormsWebView), null);
        public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create(nameof(BaseUrl), typeof(string), typeof(FormsWebView), null);

        readonly Dictionary<string, Action<string>> _localCallbacks = new Dictionary<string, Action<string>>();

        public WebViewContentType ContentType
        {
            get => (WebViewContentType)GetValue(ContentTypeProperty);
            set => SetValue(ContentTypeProperty, value);
        }

        public string Source
        {
            get => (string)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        public string BaseUrl
        {
            get => (string)GetValue(BaseUrlProperty);
            set => SetValue(BaseUrlProperty, value);
        }

        public event EventHandler OnContentLoaded;

        /// <summary>Set by the renderer: runs a script in the page and returns its value as text.</summary>
        public Func<string, Task<string>> OnJavascriptInjectionRequest { get; set; }

        public Task<string> InjectJavascriptAsync(string js) =>
            OnJavascriptInjectionRequest != null ? OnJavascriptInjectionRequest(js) : Task.FromResult<string>(null);

        public void AddLocalCallback(string name, Action<string> action) => _localCallbacks[name] = action;

        public void RemoveAllLocalCallbacks() => _localCallbacks.Clear();

        public void HandleScriptReceived(string json)
        {
            var action = JsonConvert.DeserializeObject<ActionEvent>(json);
            if (_localCallbacks.TryGetValue(action.Action, out var callback))
                callback(action.Data);
        }

        public void HandleContentLoaded() => OnContentLoaded?.Invoke(this, EventArgs.Empty);
    }
}
