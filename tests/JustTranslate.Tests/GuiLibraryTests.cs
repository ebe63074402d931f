using System.IO;
using System.Threading.Tasks;
using GUI.Dialogs;
using GUI.Models;
using GUI.Services.I18n;
using GUI.Services.Settings;
using GUI.Utilities;
using Stubs.MacOS;
using Xunit;

namespace JustTranslate.Tests
{
    [Collection("app")]
    public class GuiLibraryTests
    {
        public GuiLibraryTests(AppFixture app) { }

        [Fact]
        public void LocalizedStringsFallBackToTheDefaultThenTheKey()
        {
            var strings = I18nManager.Current;
            Assert.Equal("From:", strings.GetLocalizeAppString("Translate_From", "Von:"));
            Assert.Equal("Your trial period has expired.", strings.GetLocalizeLibString("Trail_PeriodExpired", null));
            Assert.Equal("fallback", strings.GetLocalizeAppString("No_Such_Key", "fallback"));
            Assert.Equal("No_Such_Key", strings.GetLocalizeAppString("No_Such_Key", null));
        }

        [Fact]
        public void LanguagesAreListedAndFoundByCode()
        {
            var languages = LanguageModel.Current;
            Assert.True(languages.Languages.Count > 100);
            Assert.DoesNotContain(languages.Languages, l => l.Code == "*");
            Assert.Equal("German", languages.languageForCode("de").Display);
            Assert.Equal("*", languages.AutomaticLanguage.Code);
        }

        [Fact]
        public void SettingsRoundTripThroughTheUserDefaultsFile()
        {
            AppSettings.Current.AddOrUpdateValue("test_zoom", 1.25);
            AppSettings.Current.AddOrUpdateValue("test_name", "Ann");
            Assert.Equal(1.25, AppSettings.Current.GetValueOrDefault("test_zoom", 0.0));
            Assert.Equal("Ann", AppSettings.Current.GetValueOrDefault("test_name", "x"));
            Assert.Equal(7, AppSettings.Current.GetValueOrDefault("test_missing", 7));
            Assert.Contains("\"test_name\": \"Ann\"", File.ReadAllText(Path.Combine(AppFixture.Home, ".config", "JustTranslate", "defaults.json")));
        }

        [Fact]
        public void HtmlOfTheTranslationSiteBecomesParagraphs()
        {
            Assert.Equal("A & B.\nC.\n", HtmlToText.ConvertHtml("<p></p><p>A &amp; B.<br></p><p>C.<br></p>"));
            Assert.Equal("A\nB\n", HtmlToText.ConvertHtml("<p>A</p><p>B</p>"));
        }

        [Fact]
        public async Task MessageDialogShowsItsMessageAndClosesWithOk()
        {
            var result = MainLoop.Invoke(() => MessageDialog.ShowMessage("Title", "Something happened"));
            var shown = AppFixture.WaitFor("Something happened");
            Assert.DoesNotContain(shown, l => l.Contains("#CancelButton"));
            AppFixture.Run("click OK");
            Assert.Equal(ContentDialogResult.Primary, await result);
        }
    }
}
