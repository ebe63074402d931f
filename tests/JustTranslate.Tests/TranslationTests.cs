/*
 * Runs translations through the Translate button and TranslationClient against the local
 * translation services, then checks the editor texts. The constructor resets the languages to
 * English to German and clears the target, because xUnit builds a new instance for each test while
 * the model is shared. Translation completes asynchronously, so results are awaited with Becomes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JustTranslate.Translation;
using JustTranslate.ViewModels;
using JustTranslate.Views;
using Stubs.MacOS;
using Xunit;

namespace JustTranslate.Tests
{
    /// <summary>Translation from the Translate button, against the web services' stand-in.</summary>
    [Collection("app")]
    public class TranslationTests
    {
        readonly WorkBenchPageModel _model = AppShell.Current.WorkBenchModel;

        public TranslationTests(AppFixture app)
        {
            MainLoop.Run(() =>
            {
                _model.SourceModel.Language = "en";
                _model.TargetModel.Language = "de";
                _model.TargetText = "";
            });
        }

        /// <summary>
        /// Polls on the main loop for up to 20 seconds, then asserts anyway, so a timeout shows the
        /// last value in the failure message.
        /// </summary>
        static void Becomes(Func<string> text, string expected)
        {
            MainLoop.RunUntil(() => text() == expected, TimeSpan.FromSeconds(20));
            Assert.Equal(expected, text());
        }

        [Fact]
        public void TranslatesBothParagraphsIntoTheTargetEditor()
        {
            MainLoop.Run(() => _model.SourceText = "Hello world.\nGood morning, my friend.");
            AppFixture.Run("click Translate");
            // Both paragraphs come back joined by a newline, and the expected text matches the
            // reply exactly, including the space before the newline.
            Becomes(() => _model.TargetText, "Hallo Welt. \nGut Morgen, mein Freund.");
        }

        [Fact]
        public void AutomaticSourceIsDetectedAndSwapTurnsItIntoTheUiLanguage()
        {
            // Picking "*" selects automatic detection.
            AppFixture.Run("pick Source/Language *");
            Assert.Equal("*", _model.SourceLanguage);
            MainLoop.Run(() => _model.SourceText = "Bonjour mon ami.");
            AppFixture.Run("click Translate");
            Becomes(() => _model.TargetText, "Hallo mein Freund.");
            // Swapping exchanges the two texts and moves "de" to the source. The automatic "*"
            // does not carry over; the target becomes "en".
            AppFixture.Run("click fa-refresh");
            Assert.Equal("Hallo mein Freund.", _model.SourceText);
            Assert.Equal("Bonjour mon ami.", _model.TargetText);
            Assert.Equal(("de", "en"), (_model.SourceLanguage, _model.TargetLanguage));
        }

        [Fact]
        public void EmptySourceDoesNothing()
        {
            // Text of spaces only counts as empty, so no request is logged and no popup opens.
            MainLoop.Run(() => _model.SourceText = "  ");
            var printed = AppFixture.Run("click Translate", "wait 1", "show");
            Assert.DoesNotContain(printed, l => l.StartsWith("[translate]") || l.Contains("popup"));
        }

        [Fact]
        public void WithTheServiceStoppedAnInternetErrorIsShown()
        {
            // Stops the services for this test only. The finally block restarts them so the other
            // tests can still translate.
            Stubs.Services.StandIn.Stop();
            try
            {
                MainLoop.Run(() => _model.SourceText = "Hello");
                AppFixture.Run("click Translate");
                var shown = AppFixture.WaitFor("Internet Error");
                Assert.Contains(shown, l => l.Contains("Connection could not be established with host."));
                AppFixture.Run("click OK");
            }
            finally
            {
                AppFixture.StartServices();
            }
        }

        [Fact]
        public void DemoTextOverTheLimitIsCutAndBuyingIsOffered()
        {
            // Fifty repeats of the 12-character "hello world " less the trailing space give 599
            // characters, over the 400 limit.
            var text = string.Concat(Enumerable.Repeat("hello world ", 50)).Trim();
            MainLoop.Run(() => _model.SourceText = text);
            AppFixture.Run("click Translate");
            var shown = AppFixture.WaitFor("The source text is too long!");
            Assert.Contains(shown, l => l.Contains("The Demo-Version supports only text up to 400 characters"));
            Assert.Contains(shown, l => l.Contains("\"Close\""));
            Assert.Contains("[open-uri] https://www.example.com/justtranslate/order", AppFixture.Run("click Buy"));
            // The HTML sent (with its <p></p><p> and the words) is cut at 400 characters.
            Becomes(() => _model.TargetText.Split(' ').Length.ToString(), "65");
            // The cut keeps the start of the text.
            Assert.StartsWith("hallo Welt hallo Welt", _model.TargetText);
        }

        [Fact]
        public async Task RefusedSiteMakesTheServiceUnreachable()
        {
            // Connecting to a refused domain sets the status to ServiceUnreachable without
            // throwing. The same client then recovers on the next domain.
            var client = new TranslationClient(".example.invalid");
            await client.OpenConnectionAsync(".example.invalid", _model);
            Assert.Equal(TranslationClientStatus.ServiceUnreachable, client.Status);
            await client.OpenConnectionAsync(TranslationDomains.Current.NextDomain, _model);
            Assert.Equal(TranslationClientStatus.Success, client.Status);
        }

        [Fact]
        public void ServicesMenuPutsTheTextIntoTheSourceEditor()
        {
            // Hands text to the app as the Services menu does.
            AppFixture.Run("service Guten Tag");
            Becomes(() => _model.SourceText, "Guten Tag");
        }
    }
}
