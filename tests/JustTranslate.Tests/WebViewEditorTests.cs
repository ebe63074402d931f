/*
 * Drives the two editor web views with typed keys, menu items and toolbar buttons. The page
 * reports edits asynchronously, so each test waits for the text to reach the EditorViewModel.
 * Every test starts from File > New, which the constructor runs before waiting until both editors
 * are empty. Spell-check marks are read from the "misspelled:" part of each editor's printed line.
 */
using System;
using System.Linq;
using JustTranslate.ViewModels;
using JustTranslate.Views;
using Stubs.MacOS;
using Xunit;

namespace JustTranslate.Tests
{
    /// <summary>The editors' jobs on their CodeMirror pages, driven as a person drives the program.</summary>
    [Collection("app")]
    public class WebViewEditorTests
    {
        readonly WorkBenchPageModel _model = AppShell.Current.WorkBenchModel;

        public WebViewEditorTests(AppFixture app)
        {
            AppFixture.Run("menu menu_file_new");
            Assert.True(TextBecomes(_model.SourceModel, "") && TextBecomes(_model.TargetModel, ""));
        }

        /// <summary>
        /// Polls for up to 10 seconds and then asserts, treating null text as empty. It returns
        /// true so calls can sit inside Assert.True and be joined with &amp;&amp;.
        /// </summary>
        static bool TextBecomes(EditorViewModel editor, string text)
        {
            MainLoop.RunUntil(() => (editor.Text ?? "") == text, TimeSpan.FromSeconds(10));
            Assert.Equal(text, editor.Text ?? "");
            return true;
        }

        static bool Eventually(Func<bool> condition)
        {
            // Calls the condition up to eleven times in all. Each call of Misspelled already waits
            // one second, which gives the page roughly ten seconds to settle.
            for (int i = 0; i < 10 && !condition(); i++) { }
            return condition();
        }

        /// <summary>The words the spell checker marked in the source (first) or target editor's page.</summary>
        static string Misspelled(int editor)
        {
            // Gives the page a second to update its marks before the view is read.
            MainLoop.RunFor(TimeSpan.FromSeconds(1));
            // Index 0 is the source editor and 1 the target, in the order the lines are printed.
            // The number 12 is the length of "misspelled: ".
            var line = AppFixture.Run("show").Where(l => l.Contains("webview Editor")).ElementAt(editor);
            return line.Contains("misspelled: ") ? line.Substring(line.IndexOf("misspelled: ") + 12) : "";
        }

        [Fact]
        public void TypingReachesTheModelAndMisspelledWordsAreMarked()
        {
            AppFixture.Run("focus Source/Editor", "type This is a tset");
            Assert.True(TextBecomes(_model.SourceModel, "This is a tset"));
            Assert.Equal("tset", Misspelled(0));
        }

        [Fact]
        public void UndoAndRedoFromTheMenuAndTheToolbar()
        {
            AppFixture.Run("focus Source/Editor", "type Hello");
            Assert.True(TextBecomes(_model.SourceModel, "Hello"));
            AppFixture.Run("menu menu_edit_undo");
            Assert.True(TextBecomes(_model.SourceModel, ""));
            AppFixture.Run("click Source/Redo");
            Assert.True(TextBecomes(_model.SourceModel, "Hello"));
            AppFixture.Run("click Source/Undo");
            Assert.True(TextBecomes(_model.SourceModel, ""));
            AppFixture.Run("menu menu_edit_redo");
            Assert.True(TextBecomes(_model.SourceModel, "Hello"));
        }

        [Fact]
        public void CopyPasteCutAndDeleteMoveTextBetweenTheEditors()
        {
            // Select all and copy put the source text on the clipboard, and pasting it into the
            // target copies the text across.
            AppFixture.Run("focus Source/Editor", "type Good morning", "menu menu_edit_select_all", "menu menu_edit_copy",
                "focus Target/Editor", "menu menu_edit_paste");
            Assert.True(TextBecomes(_model.TargetModel, "Good morning"));
            AppFixture.Run("focus Source/Editor", "menu menu_edit_select_all", "menu menu_edit_cut");
            Assert.True(TextBecomes(_model.SourceModel, ""));
            AppFixture.Run("focus Target/Editor", "menu menu_edit_select_all", "menu menu_edit_delete");
            Assert.True(TextBecomes(_model.TargetModel, ""));
            // Delete leaves the clipboard as the cut set it, so the toolbar Paste button puts the
            // text back into the source.
            AppFixture.Run("focus Source/Editor", "click Source/Paste");
            Assert.True(TextBecomes(_model.SourceModel, "Good morning"));
        }

        [Fact]
        public void ReplaceChangesTheTextAndFindOpensTheSearch()
        {
            // The escaped \n types Enter in the search box and selects "hello". Typing X then
            // replaces that selection.
            AppFixture.Run("focus Source/Editor", "type hello world", "menu menu_edit_find", "wait 1", "type hello\\n", "type X");
            Assert.True(TextBecomes(_model.SourceModel, "X world"));
            // Replace asks for the search term and then the replacement, and a final Enter
            // confirms the change.
            AppFixture.Run("menu menu_edit_replace", "wait 1", "type world\\n", "wait 1", "type there\\n", "type \\n");
            Assert.True(TextBecomes(_model.SourceModel, "X there"));
        }

        [Fact]
        public void NewButtonClearsItsPane()
        {
            // The New button clears only its own pane.
            AppFixture.Run("focus Source/Editor", "type One", "focus Target/Editor", "type Two", "click Target/New");
            Assert.True(TextBecomes(_model.TargetModel, ""));
            Assert.Equal("One", _model.SourceModel.Text);
        }

        [Fact]
        public void LanguageDecidesTheDictionaryAndWithoutOneNothingIsMarked()
        {
            AppFixture.Run("focus Source/Editor", "type Haus tset");
            Assert.True(TextBecomes(_model.SourceModel, "Haus tset"));
            // With the starting dictionary, both words are marked. German accepts "Haus", and
            // Japanese has no dictionary, so nothing is marked.
            Assert.True(Eventually(() => Misspelled(0) == "Haus, tset"), Misspelled(0));
            AppFixture.Run("pick Source/Language de");
            Assert.True(Eventually(() => Misspelled(0) == "tset"), Misspelled(0));
            AppFixture.Run("pick Source/Language ja");
            Assert.True(Eventually(() => Misspelled(0) == ""));
            // Restores English for the tests that follow.
            AppFixture.Run("pick Source/Language en");
        }
    }
}
