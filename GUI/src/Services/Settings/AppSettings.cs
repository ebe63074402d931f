/*
 * Hands shared code the platform's IAppSettings, looked up in DependencyService on each access.
 */
using GUI.Services.Settings.Abstractions;
using Xamarin.Forms;

namespace GUI.Services.Settings
{
    public static class AppSettings
    {
        /// <summary>The platform's settings store.</summary>
        public static IAppSettings Current => DependencyService.Get<IAppSettings>();
    }
}
