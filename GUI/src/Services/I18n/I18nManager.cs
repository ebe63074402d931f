/*
 * Looks up localized strings in the app assembly's embedded resource bundles for the current UI
 * culture. Init must run first: it sets a shared prefix, and GetResourceId adds a bundle name
 * picked by a short id. GetLocalizeString falls back to the default, then to the key.
 * TranslateExtension and the App, Lib and InAppStore wrappers all route through it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reflection;
using System.Resources;

namespace GUI.Services.I18n
{
    public class I18nManager
    {
        /// <summary>
        /// With PublicationOnly, racing threads may each build an instance, but only one is kept
        /// and returned from Current.
        /// </summary>
        private static Lazy<I18nManager> instance = new Lazy<I18nManager>(() => new I18nManager(), LazyThreadSafetyMode.PublicationOnly);
        public static I18nManager Current { get { return instance.Value; } }

        /// <summary>
        /// Static and set only by Init. It ends with a dot so that a bundle name can be appended
        /// directly.
        /// </summary>
        private static string _bundleName;

        private I18nManager()
        {
        }

        private string BundleName => _bundleName;

        /// <summary>
        /// The namespace of the running application's type is the fallback root. Each manifest
        /// resource name containing AppResources replaces it with its first dot-separated segment,
        /// and the last match wins. Example: Game.Resources.AppResources.resources with
        /// translationLocation Resources gives the prefix "Game.Resources.".
        /// </summary>
        public static void Init(Application application, string translationLocation)
        {
            var type = Application.Current.GetType();
            var assembly = type.GetTypeInfo().Assembly;
            var bundleName = type.Namespace;
            foreach (var name in assembly.GetManifestResourceNames())
            {
                if (name.Contains("AppResources"))
                {
                    var arr = name.Split('.');
                    if (arr.Count() > 0)
                    {
                        bundleName = arr[0];
                    }
                }
            }

            _bundleName = $"{bundleName}.{translationLocation}.";
        }
        
        /// <summary>
        /// Null, empty and "app" pick AppResources, "lib" picks LibResources and "iap" picks
        /// IAPResources. Any other id returns only the prefix.
        /// </summary>
        public string GetResourceId(string id)
        {
            var resId = _bundleName;

            if (string.IsNullOrEmpty(id))
            {
                resId = resId + "AppResources";
            }
            else if (id == "app")
            {
                resId = resId + "AppResources";
            }
            else if (id == "lib")
            {
                resId = resId + "LibResources";
            }
            else if (id == "iap")
            {
                resId = resId + "IAPResources";
            }
            return resId;
        }

        public string GetDefaultLanguage()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        /// <summary>
        /// A null key returns null. Any exception, such as a missing bundle, is swallowed. The
        /// finally block then replaces a null or empty result with defaultValue, or with the key
        /// itself, so an absent "Title" with no default returns "Title".
        /// </summary>
        public string GetLocalizeString(string key, string defaultValue, string resId = "app")
        {
            if (key == null)
            {
                return key;
            }

            var type = Application.Current.GetType();
            var localizableResourceId = GetResourceId(resId);

            string result = null;

            try
            {
                var resourceNames = type.GetTypeInfo().Assembly.GetManifestResourceNames();
                var assemblyRef = type.GetTypeInfo().Assembly.GetName();

                var resourceManager = new ResourceManager(localizableResourceId, type.GetTypeInfo().Assembly);
                result = resourceManager.GetString(key, CultureInfo.CurrentUICulture);
                              
            }
            catch (Exception)
            {
            }
            finally
            {
                if (string.IsNullOrEmpty(result))
                {
                    if (!string.IsNullOrEmpty(defaultValue))
                    {
                        result = defaultValue;
                    }
                    else
                    {
                        result = key;
                    }
                }
            }

            return result;
        }

        public string GetLocalizeAppString(string key, string defaultValue = null)
        {
            return GetLocalizeString(key, defaultValue, "app");
        }

        public string GetLocalizeLibString(string key, string defaultValue = null)
        {
            return GetLocalizeString(key, defaultValue, "lib");
        }

        public string GetLocalizeInAppStoreString(string key, string defaultValue = null)
        {
            return GetLocalizeString(key, defaultValue, "iap");
        }
    }

    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public TranslateExtension()
        {
        }

        public string Text { get; set; }
        public string ResId { get; set; }
        public string DefaultValue { get; set; }

        /// <summary>
        /// ResId stays null unless it is set in XAML, and null maps to AppResources.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return I18nManager.Current.GetLocalizeString(Text, DefaultValue, ResId);
        }
    }
}
