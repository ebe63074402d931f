using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GUI.Controls;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using TinyIoC;

namespace TextEditor
{
    /// <summary>Marks a class whose [WebCallback] methods the editor page may call.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HasWebCallbacksAttribute : Attribute { }

    /// <summary>Marks a method the editor page may call by its name; it answers with a Task&lt;object&gt;.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class WebCallbackAttribute : Attribute { }

    /// <summary>
    /// Finds the [HasWebCallbacks] types and their [WebCallback] methods, and calls them by name with the
    /// page's arguments, on one instance per type taken from the editor's container.
    /// </summary>
    public class WebCallbackRepository
    {
        readonly TinyIoCContainer _container;
        readonly Dictionary<string, MethodInfo> _callbacks = new Dictionary<string, MethodInfo>();
        readonly Dictionary<Type, object> _targets = new Dictionary<Type, object>();

        public WebCallbackRepository(TinyIoCContainer container)
        {
            _container = container;
        }

        public IEnumerable<Type> HasWebCallbackTypes =>
            typeof(WebCallbackRepository).GetTypeInfo().Assembly.GetTypes().Where(t => t.GetCustomAttribute<HasWebCallbacksAttribute>() != null);

        public IEnumerable<string> Names => _callbacks.Keys;

        public void Autodiscover()
        {
            foreach (var type in HasWebCallbackTypes)
                foreach (var method in type.GetMethods().Where(m => m.GetCustomAttribute<WebCallbackAttribute>() != null))
                    _callbacks[method.Name] = method;
        }

        /// <summary>Calls the callback with the arguments converted to its parameter types and returns its answer.</summary>
        public async Task<object> InvokeAsync(string name, JArray args)
        {
            var method = _callbacks[name];
            var type = method.DeclaringType;
            if (!_targets.TryGetValue(type, out var target))
                _targets[type] = target = _container.Resolve(type);
            var parameters = method.GetParameters();
            var values = parameters.Select((p, i) => args != null && i < args.Count ? args[i].ToObject(p.ParameterType) : null).ToArray();
            return await (Task<object>)method.Invoke(target, values);
        }
    }

    /// <summary>The CodeMirror page of one editor, whose script calls the registered web callbacks.</summary>
    public class EditorView : FormsWebView
    {
        readonly WebCallbackRepository _repository;

        public EditorView(WebCallbackRepository repository)
        {
            _repository = repository;
        }

        /// <summary>Makes every web callback callable from the page (xamarinInterop.invoke).</summary>
        public void SetupCallbacks()
        {
            foreach (var name in _repository.Names.ToList())
                AddLocalCallback(name, data => OnCallbackAsync(name, data));
        }

        async void OnCallbackAsync(string name, string data)
        {
            var call = JObject.Parse(data);
            var id = (int)call["id"];
            string answer;
            try
            {
                var result = await _repository.InvokeAsync(name, call["args"] as JArray);
                answer = $"xamarinInterop.resolve({id}, {JsonConvert.SerializeObject(result)});";
            }
            catch (Exception e)
            {
                answer = $"xamarinInterop.reject({id}, {JsonConvert.SerializeObject((e.InnerException ?? e).Message)});";
            }
            await InjectJavascriptAsync(answer);
        }
    }

    /// <summary>Serializes property names in snake case, e.g. LineNumber as "line_number".</summary>
    public class UnderscoreContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
    {
        protected override string ResolvePropertyName(string propertyName) =>
            string.Concat(propertyName.Select((c, i) => i > 0 && char.IsUpper(c) ? "_" + char.ToLowerInvariant(c) : char.ToLowerInvariant(c).ToString()));
    }

    /// <summary>The CodeMirror names of the editor themes, e.g. Theme_3024Day is "3024-day".</summary>
    public static class ThemesUtils
    {
        public static string GetProperString(Themes theme)
        {
            var name = theme.ToString().Substring("Theme_".Length);
            return string.Concat(name.Select((c, i) => i > 0 && char.IsUpper(c) ? "-" + char.ToLowerInvariant(c) : char.ToLowerInvariant(c).ToString()));
        }

        public static Themes ConvertToTheme(string value) =>
            Enum.GetValues(typeof(Themes)).Cast<Themes>().FirstOrDefault(t => GetProperString(t) == value);

        public static string GetCodeMirrorString(this Themes theme) => GetProperString(theme);
    }
}
