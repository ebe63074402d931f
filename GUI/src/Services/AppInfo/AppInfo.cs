using System;

using Xamarin.Forms;

namespace GUI.Services.AppInfo
{
    /*
     * Static properties
     *  ProductName - app's display name
     *  PackageName - Android Package Name / iOS Bundle ID
     *  VersionString - app's Version Name / Version Number
     *  Version - app's Version Code / Build Number
     * 
     * Static Methods
     *  ShowSettingsUI Shows the platform specific settings for your app
     */

    public static class AppInfo
    {

        /// <summary>
        /// The service is resolved on first access and then reused.
        /// </summary>
        static Lazy<IAppInfoService> _appInfo = new Lazy<IAppInfoService>(() => DependencyService.Get<IAppInfoService>());

        /// <summary>
        /// Every property call goes to the platform service; none of the results are cached.
        /// </summary>
        public static string PackageName => GetPackageName();

        public static string ProductName => GetProductName();

        public static string VersionString => GetVersionString();

        /// <summary>
        /// Falls back through ParseVersion, so this never throws on a malformed version string.
        /// </summary>
        public static Version Version => Utils.ParseVersion(VersionString);

        public static string BuildVersion => GetBuildVersion();

        /// <summary>
        /// Not set anywhere in this class; it stays null until a caller assigns it.
        /// </summary>
        public static string CopyrightString { get; set; }

        static string GetPackageName()
        {
            return _appInfo.Value.GetPackageName();
        }

        static string GetProductName()
        {
            return _appInfo.Value.GetProductName();
        }

        static string GetVersionString()
        {
            return _appInfo.Value.GetVersionString();
        }

        static string GetBuildVersion()
        {
            return _appInfo.Value.GetBuildVersion();
        }

        static void PlatformOpenSettings()
        {
            _appInfo.Value.PlatformOpenSettings();
        }

        public static void ShowSettingsUI()
        {
            PlatformOpenSettings();
        }

    }

    class Utils 
    {
        /// <summary>
        /// Parse a version, if fails will return 0.0, while also suppressing the error
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        internal static Version ParseVersion(string version)
        {
            Version v;

            if (Version.TryParse(version, out v))
                return v;

            int wholeVersion;
            // A bare number such as "7" becomes 7.0.
            if (int.TryParse(version, out wholeVersion))
                return new Version(wholeVersion, 0);
            // Null, empty or any other text gives 0.0.
            return new Version(0, 0);
        }
    }
}
