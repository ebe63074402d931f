using System;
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
    }
}
