/*
 * Drives the editor's spell checker inside the shared app: text goes in as Base64 of UTF-8,
 * answers come back as JSON strings, and each test first waits until the ignore list has loaded.
 */
using System;
using System.IO;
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
            var request = "{\"from\":3,\"lines\":[\"" + Base64("This is a tset of the chcker") + "\",\"" + Base64("(tset chcker") + "\"]}";
            var answer = (string)await checker.MisspelledSection(Base64(request));
            // With "from":3 the two lines are numbered 3 and 4, and positions are end-exclusive
            // offsets: "tset" at 10–14 and "chcker" at 22–28, and in "(tset chcker" the
            // parenthesis is skipped, so "tset" is 1–5.
            Assert.Equal("[{\"line\":3,\"errors\":2,\"positions\":[[10,14],[22,28]]},{\"line\":4,\"errors\":2,\"positions\":[[1,5],[6,12]]}]", answer.Replace(" ", ""));
            // One paragraph: words are trimmed, and a repeated word is found where it stands.
            answer = (string)await checker.MisspelledParagraph(7, Base64("(tset) is chcker, tset."));
            Assert.Equal("{\"line\":7,\"errors\":3,\"positions\":[[1,5],[10,16],[18,22]]}", answer.Replace(" ", ""));
            var suggestions = (string)await checker.FindSuggestions(Base64("tset"));
            Assert.Contains("\"test\"", suggestions);
        }

        [Fact]
        public async Task IgnoreListIsReadAtStartAndWrittenAgainWhole()
        {
            var file = Path.Combine(AppFixture.Home, "Library", "Application Support", "JustTranslate", "en", "wordlist.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The twenty blank lines between the two words must not become entries.
            File.WriteAllText(file, "qwertzu" + new string('\n', 20) + "asdfghj\n");
            var checker = new SpellChecker();
            Assert.True(MainLoop.RunUntil(() => checker.IgnoreList != null, TimeSpan.FromSeconds(20)));
            Assert.Equal(new[] { "qwertzu", "asdfghj" }, checker.IgnoreList);
            await checker.AddToIgnoreList(Base64("yxcvbnm"));
            // The whole file is written again, one word per line, without the blank lines.
            Assert.Equal("qwertzu\nasdfghj\nyxcvbnm\n", File.ReadAllText(file));
            var answer = (string)await checker.MisspelledParagraph(0, Base64("yxcvbnm qwertzu"));
            Assert.Contains("\"errors\":0", answer.Replace(" ", ""));
        }
    }
}
