/*
 * Implements the macOS services that the shared code gets from DependencyService, each one
 * registered by an assembly attribute. These are settings in NSUserDefaults, name and version from
 * the program assembly, installed font families, full-screen control of the key window, and
 * open/save panels that return PCLExt files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using GUI.MacOS;
using GUI.Services.AppInfo;
using GUI.Services.Fonts;
using GUI.Services.Platform;
using GUI.Services.Settings.Abstractions;
using PCLExt.FileStorage;
using PCLExt.FileStorage.MacOS;
using Smart.Forms.UI;
using Xamarin.Forms;

[assembly: Dependency(typeof(AppSettingsImplementation))]
[assembly: Dependency(typeof(AppInfoImplementation))]
[assembly: Dependency(typeof(FontManagerImplementation))]
[assembly: Dependency(typeof(WindowSupportImplementation))]
[assembly: Dependency(typeof(FilePickerImplementation))]

namespace GUI.MacOS
{
    /// <summary>The app settings, kept in the user defaults.</summary>
    public class AppSettingsImplementation : IAppSettings
    {
        static NSUserDefaults Defaults => NSUserDefaults.StandardUserDefaults;

        /// <summary>
        /// Presence is tested with StringForKey. A null result returns defaultValue without calling
        /// read.
        /// </summary>
        static T Get<T>(string key, T defaultValue, Func<string, T> read) =>
            Defaults.StringForKey(key) == null ? defaultValue : read(key);

        /// <summary>
        /// Every writer reports true, and nothing is turned into false.
        /// </summary>
        static bool Set(string key, Action<string> write)
        {
            write(key);
            return true;
        }

        /// <summary>
        /// The invariant culture makes 1.5m stored as "1.5" under any locale, which matches the
        /// invariant Parse calls below.
        /// </summary>
        static string Text(IFormattable value) => value.ToString(null, CultureInfo.InvariantCulture);

        /// <summary>
        /// decimal, long, DateTime and Guid values are kept as text and parsed back, so stored text
        /// that doesn't parse throws.
        /// </summary>
        public decimal GetValueOrDefault(string key, decimal defaultValue) => Get(key, defaultValue, k => decimal.Parse(Defaults.StringForKey(k), CultureInfo.InvariantCulture));
        public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue, Defaults.BoolForKey);
        public long GetValueOrDefault(string key, long defaultValue) => Get(key, defaultValue, k => long.Parse(Defaults.StringForKey(k), CultureInfo.InvariantCulture));
        public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue, Defaults.StringForKey);
        /// <summary>
        /// int, float, double and bool use the native typed accessors. The int getter narrows the
        /// native integer with a cast.
        /// </summary>
        public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue, k => (int)Defaults.IntForKey(k));
        public float GetValueOrDefault(string key, float defaultValue) => Get(key, defaultValue, k => (float)Defaults.DoubleForKey(k));
        /// <summary>
        /// RoundtripKind pairs with the "O" format written below, so a UTC time reads back as UTC.
        /// </summary>
        public DateTime GetValueOrDefault(string key, DateTime defaultValue) => Get(key, defaultValue, k => DateTime.Parse(Defaults.StringForKey(k), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
        public Guid GetValueOrDefault(string key, Guid defaultValue) => Get(key, defaultValue, k => Guid.Parse(Defaults.StringForKey(k)));
        public double GetValueOrDefault(string key, double defaultValue) => Get(key, defaultValue, Defaults.DoubleForKey);

        public bool AddOrUpdateValue(string key, decimal value) => Set(key, k => Defaults.SetString(Text(value), k));
        public bool AddOrUpdateValue(string key, bool value) => Set(key, k => Defaults.SetBool(value, k));
        public bool AddOrUpdateValue(string key, long value) => Set(key, k => Defaults.SetString(Text(value), k));
        public bool AddOrUpdateValue(string key, string value) => Set(key, k => Defaults.SetString(value, k));
        public bool AddOrUpdateValue(string key, int value) => Set(key, k => Defaults.SetInt(value, k));
        /// <summary>
        /// A float is widened to double when stored and cast back when read.
        /// </summary>
        public bool AddOrUpdateValue(string key, float value) => Set(key, k => Defaults.SetDouble(value, k));
        public bool AddOrUpdateValue(string key, DateTime value) => Set(key, k => Defaults.SetString(value.ToString("O", CultureInfo.InvariantCulture), k));
        public bool AddOrUpdateValue(string key, Guid value) => Set(key, k => Defaults.SetString(value.ToString(), k));
        public bool AddOrUpdateValue(string key, double value) => Set(key, k => Defaults.SetDouble(value, k));

        public void Remove(string key) => Defaults.RemoveObject(key);
        /// <summary>
        /// This uses the same test as Get, so Contains is true exactly when a getter would not
        /// return its default.
        /// </summary>
        public bool Contains(string key) => Defaults.StringForKey(key) != null;
    }

    /// <summary>The application's name and version, from the program's assembly (the bundle on macOS).</summary>
    public class AppInfoImplementation : IAppInfoService
    {
        /// <summary>
        /// The assembly that holds this class is used for all the values below.
        /// </summary>
        static Assembly Program => typeof(AppInfoImplementation).Assembly;

        public string GetPackageName() => Program.GetName().Name;
        /// <summary>
        /// Without an AssemblyProduct attribute, the package name is used.
        /// </summary>
        public string GetProductName() => Program.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? GetPackageName();
        public string GetVersionString() => Program.GetName().Version.ToString(3);
        public string GetBuildVersion() => Program.GetName().Version.Revision.ToString(CultureInfo.InvariantCulture);
        public void PlatformOpenSettings() => Device.OpenUri(new Uri("x-apple.systempreferences:"));
    }

    /// <summary>The installed font families.</summary>
    public class FontManagerImplementation : IFontManager
    {
        public IEnumerable<string> AvailableFonts => NSFontManager.SharedFontManager.AvailableFontFamilies;
    }

    public class WindowSupportImplementation : IWindowSupport
    {
        /// <summary>
        /// Acts on the key window only. With no key window, IsFullScreen is false and both changes
        /// do nothing.
        /// </summary>
        static NSWindow Window => NSApplication.SharedApplication.KeyWindow;

        public bool IsFullScreen() => Window?.IsFullScreenMode() ?? false;
        /// <summary>
        /// ToggleFullScreen flips the mode, so the state is checked first to make Enter and Exit
        /// one-way.
        /// </summary>
        public void EnterFullScreen() { if (!IsFullScreen()) Window?.ToggleFullScreen(null); }
        public void ExitFullScreen() { if (IsFullScreen()) Window?.ToggleFullScreen(null); }
    }

    /// <summary>Open and save panels; the chosen files become recent documents, as on macOS.</summary>
    public class FilePickerImplementation : IFilePicker
    {
        /// <summary>
        /// {"Text": [".txt", "md"]} becomes ["txt", "md"], and null fileTypes gives null.
        /// </summary>
        static string[] Extensions(IDictionary<string, IList<string>> fileTypes) =>
            fileTypes?.Values.SelectMany(t => t).Select(t => t.TrimStart('.')).ToArray();

        static IFile Picked(NSSavePanel panel, nint response)
        {
            // Cancel or a missing URL gives null. An accepted URL is also added to the recent
            // documents.
            if (response != (nint)NSModalResponse.OK || panel.Url == null)
                return null;
            NSDocumentController.SharedDocumentController.NoteNewRecentDocumentURL(panel.Url);
            return new MacFileImplementation(panel.Url);
        }

        public Task<IFile> PickSingleFileAsync(IDictionary<string, IList<string>> fileTypes)
        {
            var panel = NSOpenPanel.OpenPanel;
            panel.AllowedFileTypes = Extensions(fileTypes);
            // RunModal blocks until the panel closes.
            return Task.FromResult(Picked(panel, panel.RunModal()));
        }

        public Task<IFile> PickSaveFileAsync(IDictionary<string, IList<string>> fileTypes)
        {
            var panel = NSSavePanel.SavePanel;
            panel.AllowedFileTypes = Extensions(fileTypes);
            return Task.FromResult(Picked(panel, panel.RunModal()));
        }
    }
}
