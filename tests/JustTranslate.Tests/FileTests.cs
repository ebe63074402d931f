/*
 * Drives the File menu, the open and save panels and the editors' Load and Save buttons against
 * the one shared app. Each test gets a new instance, so the constructor resets both editors to
 * Hello world/en and Hallo Welt/de and makes a fresh folder. Panels are answered with a path
 * queued before the command runs. Results are checked on WorkBenchPageModel after polling the main
 * loop.
 */
using System;
using System.IO;
using JustTranslate.ViewModels;
using JustTranslate.Views;
using Stubs.MacOS;
using Xunit;

namespace JustTranslate.Tests
{
    /// <summary>The File menu's jobs on WorkBenchPageModel and the editors' own text files, through the panels.</summary>
    [Collection("app")]
    public class FileTests
    {
        /// <summary>
        /// This is read when the instance is built, after the collection fixture has already
        /// started the app.
        /// </summary>
        readonly WorkBenchPageModel _model = AppShell.Current.WorkBenchModel;
        readonly string _folder = Directory.CreateTempSubdirectory("jt-docs-").FullName;

        public FileTests(AppFixture app)
        {
            Fill("Hello world", "en", "Hallo Welt", "de");
        }

        /// <summary>Sets both editors and lets their pages' echo of the new text come back.</summary>
        void Fill(string source, string sourceLanguage, string target, string targetLanguage)
        {
            MainLoop.Run(() =>
            {
                _model.SourceText = source;
                _model.SourceLanguage = sourceLanguage;
                _model.TargetText = target;
                _model.TargetLanguage = targetLanguage;
            });
            AppFixture.Run("wait 1");
        }

        /// <summary>Runs a command that opens a panel, answering it with the path (empty: cancel).</summary>
        static void WithPanel(string command, string path)
        {
            // The path is queued before the command, so it is waiting when the panel asks for it.
            Host.QueueInput(path);
            AppFixture.Run("wait 1", command, "wait 1");
        }

        void AssertShows(string source, string sourceLanguage, string target, string targetLanguage)
        {
            MainLoop.RunUntil(() => _model.SourceText == source && _model.TargetText == target, TimeSpan.FromSeconds(5));
            // If the wait above times out, this still asserts all four values, so a failure shows
            // up as a mismatch rather than a hang.
            Assert.Equal((source, sourceLanguage, target, targetLanguage), (_model.SourceText, _model.SourceLanguage, _model.TargetText, _model.TargetLanguage));
        }

        [Fact]
        public void NewClearsBothEditors()
        {
            AppFixture.Run("menu menu_file_new");
            // New empties both texts but keeps the languages.
            AssertShows("", "en", "", "de");
        }

        [Fact]
        public void SaveAsThenSaveWriteTheDocumentAndOpenRestoresIt()
        {
            var path = Path.Combine(_folder, "doc");
            WithPanel("menu menu_file_saveas", path);
            // Save As adds the .jtd extension and writes the fields in this order.
            Assert.Equal("{\"version\":0,\"source_language\":\"en\",\"source\":\"Hello world\",\"target_language\":\"de\",\"target\":\"Hallo Welt\"}",
                File.ReadAllText(path + ".jtd"));
            Fill("Bonjour", "fr", "Hello", "en");
            // Save writes to the same file without a panel.
            AppFixture.Run("menu menu_file_save", "wait 1");
            Assert.Contains("\"source\":\"Bonjour\"", File.ReadAllText(path + ".jtd"));
            Fill("x", "en", "y", "de");
            WithPanel("menu menu_file_open", path + ".jtd");
            AssertShows("Bonjour", "fr", "Hello", "en");
            // A document the panels returned is a recent one, which the Finder may open; another file is not opened.
            Fill("x", "en", "y", "de");
            Assert.Contains(AppFixture.Run("openfile " + path + ".jtd"), l => l.EndsWith(": opened"));
            AssertShows("Bonjour", "fr", "Hello", "en");
            File.WriteAllText(Path.Combine(_folder, "other.jtd"), File.ReadAllText(path + ".jtd"));
            // Whether openfile opens a file depends on its path, not its content: this copy has
            // the same content and is still refused.
            Assert.Contains(AppFixture.Run("openfile " + Path.Combine(_folder, "other.jtd")), l => l.EndsWith(": not opened"));
            // A save that fails says so.
            Directory.Delete(_folder, true);
            AppFixture.Run("menu menu_file_save");
            Assert.Contains(AppFixture.WaitFor("page MessageDialog"), l => l.Contains(_folder));
            AppFixture.Run("click OK");
        }

        [Fact]
        public void OpeningATextFileFillsOnlyTheSourceAndACancelledPanelChangesNothing()
        {
            File.WriteAllText(Path.Combine(_folder, "a.txt"), "Plain text");
            WithPanel("menu menu_file_open", Path.Combine(_folder, "a.txt"));
            // A text file replaces only the source text; both languages and the target stay as
            // they were.
            AssertShows("Plain text", "en", "Hallo Welt", "de");
            WithPanel("menu menu_file_open", "");
            AssertShows("Plain text", "en", "Hallo Welt", "de");
        }

        [Fact]
        public void DamagedDocumentIsReadAsFarAsItParses()
        {
            var path = Path.Combine(_folder, "damaged.jtd");
            // A complete JSON object followed by extra text is still read up to its closing brace.
            File.WriteAllText(path, "{\"version\":0,\"source_language\":\"fr\",\"source\":\"Bonjour\",\"target_language\":\"en\",\"target\":\"Hello\"}\n rest of a longer file\"}");
            WithPanel("menu menu_file_open", path);
            AssertShows("Bonjour", "fr", "Hello", "en");
            // The extra text directly after the brace, with no newline, is handled the same way.
            File.WriteAllText(path, "{\"version\":0,\"source_language\":\"it\",\"source\":\"Ciao\",\"target_language\":\"en\",\"target\":\"Hello\"}file\"}");
            WithPanel("menu menu_file_open", path);
            AssertShows("Ciao", "it", "Hello", "en");
        }

        [Fact]
        public void SessionAndPreferencesAreKeptForTheNextStart()
        {
            var session = Path.Combine(AppFixture.Home, "Library", "Application Support", "JustTranslate", "Documents", "session.jtd");
            AppFixture.Run("wait 1");
            MainLoop.Run(() => { _model.ZoomIn(); _model.OnSleep(); });
            Assert.Equal(1.25, Preferences.Current.ZoomFactor);
            // The Assert.True fails if OnSleep has not written the session within five seconds.
            Assert.True(MainLoop.RunUntil(() => File.ReadAllText(session).Contains("\"source\":\"Hello world\""), TimeSpan.FromSeconds(5)));
            Fill("changed", "it", "changed", "fr");
            // OnAppearing reloads the saved session, replacing the "changed" edits.
            MainLoop.Run(() => _model.OnAppearing());
            AssertShows("Hello world", "en", "Hallo Welt", "de");
            // A save that finds the session still being read leaves the saved session as it was.
            MainLoop.Run(() => { _model.OnAppearing(); _model.OnSleep(); });
            // This gives the reload and the save time to finish before the file is read.
            AppFixture.Run("wait 1");
            Assert.Contains("\"source\":\"Hello world\"", File.ReadAllText(session));
            MainLoop.Run(() => _model.ActualSize());
        }

        [Fact]
        public void EditorsSaveAndLoadTextFiles()
        {
            var path = Path.Combine(_folder, "target.txt");
            File.WriteAllText(path, "An older and longer text");
            // Saving over a longer file must leave only the new text, with no tail of the old one.
            WithPanel("click Target/Save", path);
            Assert.Equal("Hallo Welt", File.ReadAllText(path).TrimEnd());
            WithPanel("click Source/Load", path);
            Assert.True(MainLoop.RunUntil(() => _model.SourceText.TrimEnd() == "Hallo Welt", TimeSpan.FromSeconds(5)));
        }
    }
}
