/*
 * Each property reads or writes the platform settings store directly through AppSettings.Current,
 * with the getter's argument as the default for an unset key. Nothing is held in memory, and enums
 * are kept as an int or as their name.
 */
using System;
using GUI.Services.Settings;
using GUI.Services.Settings.Abstractions;
using GUI.Services.Settings.Abstractions.Extensions;
using TextEditor;
using Xamarin.Forms;

namespace JustTranslate.ViewModels
{
    /// <summary>The user's preferences and the trial's counters, kept in the app settings under their property names.</summary>
    public class Preferences
    {
        /// <summary>The length of the trial.</summary>
        const int TrialMinutes = 30;

        public static Preferences Current { get; } = new Preferences();

        static IAppSettings Settings => AppSettings.Current;

        /// <summary>
        /// The default is true, so a store without this key reports a first run.
        /// </summary>
        public bool IsFirstRun { get => Settings.GetValueOrDefault(true); set => Settings.AddOrUpdateValue(value); }

        public int Sessions { get => Settings.GetValueOrDefault(0); set => Settings.AddOrUpdateValue(value); }

        /// <summary>
        /// This is not stored and is always TrialMinutes long.
        /// </summary>
        public TimeSpan MaxSessionTime => TimeSpan.FromMinutes(TrialMinutes);

        public TimeSpan TimeConsumed
        {
            // Kept as total seconds in a double, so 90 seconds is stored as 90.0. An unset key
            // reads as zero.
            get => TimeSpan.FromSeconds(Settings.GetValueOrDefault(0.0));
            set => Settings.AddOrUpdateValue(value.TotalSeconds);
        }

        /// <summary>Kept under "lightMode", where the shell reads it at start.</summary>
        public bool IsLightTheme { get => Settings.GetValueOrDefault(true, "lightMode"); set => Settings.AddOrUpdateValue(value, "lightMode"); }

        public string SourceLanguage { get => Settings.GetValueOrDefault("en"); set => Settings.AddOrUpdateValue(value); }

        public string TargetLanguage { get => Settings.GetValueOrDefault("de"); set => Settings.AddOrUpdateValue(value); }

        public Themes EditorTheme
        {
            // Stored by name, and an unknown or unparsable name gives Theme_Default.
            get => Enum.TryParse(Settings.GetValueOrDefault(nameof(Themes.Theme_Default)), out Themes theme) ? theme : Themes.Theme_Default;
            set => Settings.AddOrUpdateValue(value.ToString());
        }

        public string FontFamily { get => Settings.GetValueOrDefault("Arial"); set => Settings.AddOrUpdateValue(value); }

        /// <summary>
        /// Kept as the enum's int, so Bold|Italic is stored as 3. The default 0 means no
        /// attributes.
        /// </summary>
        public FontAttributes FontAttributes { get => (FontAttributes)Settings.GetValueOrDefault(0); set => Settings.AddOrUpdateValue((int)value); }

        public int FontSize { get => Settings.GetValueOrDefault(12); set => Settings.AddOrUpdateValue(value); }

        public double ZoomFactor { get => Settings.GetValueOrDefault(1.0); set => Settings.AddOrUpdateValue(value); }
    }
}
