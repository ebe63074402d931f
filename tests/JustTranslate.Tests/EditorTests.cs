using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Stubs.MacOS;
using TextEditor;
using Xunit;

namespace JustTranslate.Tests
{
    [Collection("app")]
    public class EditorTests
    {
        public EditorTests(AppFixture app) { }

        static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        [Fact]
        public void EditorPageHoldsCodeMirrorItsModesAndTheEditorScripts()
        {
            var page = Instance.Current.EditorPage;
            Assert.Contains("CodeMirror.defineMode(\"javascript\"", page);
            Assert.Contains("var cmDelegate", page);
            Assert.Contains("xamarinInterop", page);
            Assert.Contains("startSpellCheck", page);
            Assert.Contains("<style>", page);
        }

        [Fact]
        public async Task SpellCheckerMarksMisspelledWordsAndSuggests()
        {
            var checker = new SpellChecker();
            Assert.True(MainLoop.RunUntil(() => checker.IgnoreList != null, TimeSpan.FromSeconds(20)));
            var request = "{\"from\":3,\"lines\":[\"" + Base64("This is a tset of the chcker") + "\"]}";
            var answer = (string)await checker.MisspelledSection(Base64(request));
            Assert.Equal("[{\"line\":3,\"errors\":2,\"positions\":[[10,14],[22,28]]}]", answer.Replace(" ", ""));
            var suggestions = (string)await checker.FindSuggestions(Base64("tset"));
            Assert.Contains("\"test\"", suggestions);
        }

        [Fact]
        public async Task SpellCheckerWithoutDictionaryMarksNothing()
        {
            var checker = new SpellChecker();
            Assert.True(MainLoop.RunUntil(() => checker.IgnoreList != null, TimeSpan.FromSeconds(20)));
            var englishList = checker.IgnoreList;
            checker.ChangeLanguage("xx");
            Assert.True(MainLoop.RunUntil(() => checker.IgnoreList != englishList, TimeSpan.FromSeconds(20)));
            var request = "{\"from\":0,\"lines\":[\"" + Base64("tset chcker") + "\"]}";
            Assert.Equal("[]", (string)await checker.MisspelledSection(Base64(request)));
        }

        [Fact]
        public void ThemeNamesRoundTrip()
        {
            foreach (var theme in Enum.GetValues(typeof(Themes)).Cast<Themes>())
                Assert.Equal(theme, ThemesUtils.ConvertToTheme(ThemesUtils.GetProperString(theme)));
            Assert.Equal("3024-day", Themes.Theme_3024Day.GetCodeMirrorString());
            Assert.Equal("base16-dark", ThemesUtils.GetProperString(Themes.Theme_Base16Dark));
        }
    }
}
