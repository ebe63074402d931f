using System.Linq;
using AppKit;
using GUI.MacOS;
using JustTranslate.ViewModels;
using Stubs.MacOS;
using Xunit;

namespace JustTranslate.Tests
{
    [Collection("app")]
    public class StartTests
    {
        readonly AppFixture _app;

        public StartTests(AppFixture app) { _app = app; }

        [Fact]
        public void FirstRunLeadsThroughEulaAndNagScreenToTheWorkbench()
        {
            var log = _app.StartLog;
            Assert.Contains(log, l => l.Contains("page EulaDialog"));
            // While the EULA is open the shell is disabled, and so is the File menu.
            Assert.Contains("[menu] menu_file_new is disabled", log);
            Assert.Contains(log, l => l.Contains("page NagscreenDialog"));
            Assert.Contains(log, l => l.Contains("label \"From:\""));
            Assert.Contains(log, l => l.Contains("label \"To:\""));
            Assert.False(Preferences.Current.IsFirstRun);
            Assert.Equal(1, Preferences.Current.Sessions);
            // Once the popups are closed the menu bar is enabled again.
            Assert.True(MainLoop.Invoke(() => NSApplication.SharedApplication.MainMenu.FindItemByIdentifier("menu_file").Enabled));
        }
    }
}
