/*
 * Exercises the menu bar, toolbar buttons and dialogs of the running app through AppFixture
 * commands, checking both the printed log lines and the shared WorkBenchPageModel. All tests share
 * one app and one model. Several therefore return zoom or appearance to a neutral value at the
 * end, while the font size and theme set in the options test persist. Most tests close the dialogs
 * they open, so the next test finds the workbench on top.
 */
using System;
using System.IO;
using System.Linq;
using AppKit;
using GUI.Dialogs;
using GUI.MacOS;
using JustTranslate.ViewModels;
using JustTranslate.Views;
using Stubs.MacOS;
using TextEditor;
using Xunit;

namespace JustTranslate.Tests
{
    /// <summary>The app, View and Help menus, options, themes, print and the newsletter.</summary>
    [Collection("app")]
    public class MenuTests
    {
        /// <summary>
        /// The model comes from the app shell, so every test class sees the same instance and its
        /// state carries over between tests.
        /// </summary>
        readonly WorkBenchPageModel _model = AppShell.Current.WorkBenchModel;

        public MenuTests(AppFixture app) { }

        [Fact]
        public void AboutAndFirstStepsOpenTheirDialogs()
        {
            AppFixture.Run("menu menu_about");
            AppFixture.WaitFor("page AboutDialog \"About Just Translate\"");
            AppFixture.Run("click OK", "menu menu_help_first_steps");
            AppFixture.WaitFor("page FirstStepsDialog");
            AppFixture.Run("click OK");
        }

        [Fact]
        public void PreferencesApplyToBothEditorsAndAreKept()
        {
            AppFixture.Run("click Options");
            AppFixture.WaitFor("#ThemesPicker");
            AppFixture.Run("pick FontSizePicker 16", "pick ThemesPicker night", "click OK");
            // The chosen values may not apply at once, so the test waits up to five seconds for
            // the font size.
            MainLoop.RunUntil(() => Preferences.Current.FontSize == 16, TimeSpan.FromSeconds(5));
            Assert.Equal((16, Themes.Theme_Night), (Preferences.Current.FontSize, Preferences.Current.EditorTheme));
            // Each editor's font size is the preference size times the zoom factor; for example,
            // 16 at a zoom of 1.25 gives 20.
            Assert.Equal(16 * _model.ZoomFactor, _model.SourceModel.FontSize);
            Assert.Equal(16 * _model.ZoomFactor, _model.TargetModel.FontSize);
            Assert.Equal(Themes.Theme_Night, _model.TargetModel.Theme);
        }

        [Fact]
        public void ZoomChangesBothEditorsFontSize()
        {
            var size = _model.FontSize;
            AppFixture.Run("menu menu_view_zoom_in");
            // Starting from a factor of 1, one zoom-in gives 1.25 and two zoom-outs from there
            // give 0.75, so each step moves the factor by 0.25.
            Assert.Equal(size * 1.25, _model.SourceModel.FontSize);
            AppFixture.Run("menu menu_view_zoom_out", "menu menu_view_zoom_out");
            Assert.Equal(size * 0.75, _model.TargetModel.FontSize);
            AppFixture.Run("menu menu_view_actual_size");
            Assert.Equal(size, _model.SourceModel.FontSize);
        }

        [Fact]
        public void ZoomPickedInTheOptionsAfterAnUnlistedZoomIsKept()
        {
            // Two zoom-ins from actual size make 1.5, which the picker must show as "150 %".
            AppFixture.Run("menu menu_view_actual_size", "menu menu_view_zoom_in", "menu menu_view_zoom_in", "click Options");
            Assert.Contains(AppFixture.WaitFor("#ZoomPicker"), l => l.Contains("#ZoomPicker: \"150 %\""));
            AppFixture.Run("pick ZoomPicker 200 %", "click OK");
            // After that, picking 200 % must still reach the model as 2.0.
            Assert.True(MainLoop.RunUntil(() => _model.ZoomFactor == 2.0, TimeSpan.FromSeconds(5)));
            // Resets zoom and saves, so the stored data holds actual size for the tests that
            // follow.
            AppFixture.Run("menu menu_view_actual_size");
            MainLoop.Run(() => _model.SaveData());
        }

        [Fact]
        public void FullScreenTogglesTheWindowAndTheItemsTitle()
        {
            // The item is looked up again on the main loop each time, because its title changes
            // with the window state.
            NSMenuItem Item() => MainLoop.Invoke(() => NSApplication.SharedApplication.MainMenu.FindItemByIdentifier("menu_view_fullscreen"));
            Assert.Contains("[window] full screen on", AppFixture.Run("menu menu_view_fullscreen"));
            Assert.Equal("Exit Full Screen", Item().Title);
            Assert.Contains("[window] full screen off", AppFixture.Run("menu menu_view_fullscreen"));
            Assert.Equal("Enter Full Screen", Item().Title);
        }

        [Fact]
        public void HelpShowsTheHelpPageAndTheAddressesOpen()
        {
            AppFixture.Run("menu menu_help_help");
            AppFixture.WaitFor("webview Just Translate Help");
            AppFixture.Run("click OK");
            // Each menu item prints an [open-uri] line, and the expected list follows the order of
            // the menu commands.
            var opened = AppFixture.Run("menu menu_help_support", "menu menu_help_home", "menu menu_help_facebook", "menu menu_help_twitter", "menu menu_help_newsletter")
                .Where(l => l.StartsWith("[open-uri]"));
            // Substring(11) drops the "[open-uri] " prefix, which is 11 characters long.
            Assert.Equal(new[] { "https://www.example.com/justtranslate/support", "https://www.example.com/justtranslate/", "https://facebook.example/justtranslate",
                "https://twitter.example/justtranslate", "https://www.example.com/newsletter" }, opened.Select(l => l.Substring(11)));
            // Privacy Policy is an item of the side menu, which macOS hides.
            MainLoop.StartTimer(TimeSpan.FromMilliseconds(100), () => { AppShell.Current.GetHelpDelegate().ShowPrivacyPolicy(); return false; });
            // The timer fires within the half-second wait, so the opened address appears in that
            // wait's output.
            Assert.Contains("[open-uri] https://www.example.com/privacy-policy", AppFixture.Run("wait 0.5"));
        }

        [Fact]
        public void NewsletterRejectsABadAddressAndSendsAGoodOne()
        {
            // The dialog is built and shown on the main loop. The task from ShowAsync is kept to
            // check later that subscribing completes it.
            var dialog = MainLoop.Invoke(() => new NewsletterDialog());
            var result = MainLoop.Invoke(() => dialog.ShowAsync());
            AppFixture.WaitFor("page NewsletterDialog");
            // An incomplete address raises an alert, and the dialog stays open.
            Assert.Contains(AppFixture.Run("focus Email", "type ann@", "click Subscribe"), l => l.StartsWith("[alert]") && l.Contains("Incorrect email format."));
            Assert.Contains(AppFixture.Run("show"), l => l.Contains("page NewsletterDialog"));
            // Typing continues in the Email field and completes the address. After the name is
            // given, Subscribe sends it and the dialog's task completes within the two-second
            // wait.
            var sent = AppFixture.Run("type example.com", "focus Name", "type Ann", "click Subscribe", "wait 2");
            Assert.Contains("[newsletter] ann@example.com", sent);
            Assert.True(result.IsCompleted);
        }

        [Fact]
        public void StyleToggleAndAppearanceSwitchTheStyleSheets()
        {
            const string light = "background #FFFFFFFF", dark = "background #FF1E1E1E";
            // Each step waits half a second for the style sheet to switch before the page is read.
            AppFixture.Run("appearance light", "wait 0.5");
            Assert.Contains(AppFixture.Run("show"), l => l.Contains("page WorkBenchPage") && l.Contains(light));
            // The Style button switches to the dark sheet even under a light system appearance. A
            // later light appearance event switches back.
            AppFixture.Run("click Style", "wait 0.5");
            Assert.Contains(AppFixture.Run("show"), l => l.Contains("page WorkBenchPage") && l.Contains(dark));
            AppFixture.Run("appearance light", "wait 0.5");
            Assert.Contains(AppFixture.Run("show"), l => l.Contains("page WorkBenchPage") && l.Contains(light));
        }

        [Fact]
        public void PrintWritesAPdfAndPageSetupShowsTheLayout()
        {
            MainLoop.Run(() => _model.SourceText = "Printed text");
            // The printed file's path follows "[print] ", which is 8 characters. Single requires
            // exactly one print line.
            var printed = AppFixture.Run("focus Source/Editor", "menu menu_file_print", "wait 4").Single(l => l.StartsWith("[print] "));
            // The file must begin with the PDF header.
            Assert.StartsWith("%PDF", File.ReadAllText(printed.Substring(8)));
            Assert.Contains(AppFixture.Run("click Source/Print", "wait 4"), l => l.StartsWith("[print] "));
            // Page setup reports A4 portrait in points.
            Assert.Contains("[page layout] A4 595x842, portrait", AppFixture.Run("menu menu_file_page_setup"));
        }
    }
}
