using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using JustTranslate.MacOS;
using Stubs.MacOS;
using Xunit;

namespace JustTranslate.Tests
{
    /// <summary>
    /// One program for all tests, started as the host starts it (menu bar from the storyboard, then the
    /// application delegate) with a fresh HOME, and led through the first run to the workbench.
    /// </summary>
    public sealed class AppFixture
    {
        public static readonly string Home = Directory.CreateTempSubdirectory("jt-home-").FullName;

        public List<string> StartLog { get; } = new List<string>();

        /// <summary>The web services' stand-in, where the test settings point the proxy variables.</summary>
        public static void StartServices() =>
            Stubs.Services.StandIn.Start(new Uri(Environment.GetEnvironmentVariable("HTTPS_PROXY")).Port, Environment.GetEnvironmentVariable("SSL_CERT_FILE"));

        public AppFixture()
        {
            Environment.SetEnvironmentVariable("HOME", Home);
            StartServices();
            MainLoop.EnsureStarted();
            MainLoop.Run(() =>
            {
                NSApplication.SharedApplication.MainMenu = NSApplication.LoadMainMenu(Path.Combine(AppContext.BaseDirectory, "Main.storyboard"));
                var appDelegate = new AppDelegate();
                NSApplication.SharedApplication.Delegate = appDelegate;
                appDelegate.DidFinishLaunching(null);
            });
            StartLog.AddRange(WaitFor("EulaDialog"));
            StartLog.AddRange(Run("menu menu_file_new", "click Accept"));
            StartLog.AddRange(WaitFor("\"Continue\" #PrimaryButton (enabled)"));
            StartLog.AddRange(Run("click Continue"));
            StartLog.AddRange(WaitFor("\"Translate\" #translate_button (enabled)"));
            MainLoop.RunUntil(() => ViewModels.Preferences.Current.Sessions > 0, TimeSpan.FromSeconds(5));
        }

        /// <summary>Runs host commands and returns what they printed.</summary>
        public static List<string> Run(params string[] commands) => commands.SelectMany(c => Host.Execute(c)).ToList();

        /// <summary>Shows the window until a line holds the text; returns the last show.</summary>
        public static List<string> WaitFor(string text, int seconds = 20)
        {
            List<string> shown = null;
            MainLoop.RunUntil(() => (shown = MainLoop.Invoke(() => Host.Show().ToList())).Any(l => l.Contains(text)), TimeSpan.FromSeconds(seconds));
            Assert.Contains(shown, l => l.Contains(text));
            return shown;
        }
    }

    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
