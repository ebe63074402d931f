/*
 * Checks three shared GUI-library singletons in the running app: the localized string lookup and
 * its fallback order, the language list with lookup by code, and how the LanguagePicker control
 * keeps its code, selected item and selected language in step. The picker test runs inside
 * MainLoop.Run because it creates and drives a control.
 */
using System.Collections.Generic;
using GUI.Controls;
using GUI.Models;
using GUI.Services.I18n;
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
            // The given default "Von:" loses to the stored string, so a key that is found wins
            // over the default.
            Assert.Equal("From:", strings.GetLocalizeAppString("Translate_From", "Von:"));
            Assert.Equal("Your trial period has expired.", strings.GetLocalizeLibString("Trail_PeriodExpired", null));
            // An unknown key returns the default when one is given, and the key itself when the
            // default is null.
            Assert.Equal("fallback", strings.GetLocalizeAppString("No_Such_Key", "fallback"));
            Assert.Equal("No_Such_Key", strings.GetLocalizeAppString("No_Such_Key", null));
        }

        [Fact]
        public void LanguagesAreListedAndFoundByCode()
        {
            var languages = LanguageModel.Current;
            Assert.True(languages.Languages.Count > 100);
            // The automatic-detection entry with code "*" is not in the list; it is reached
            // through AutomaticLanguage instead.
            Assert.DoesNotContain(languages.Languages, l => l.Code == "*");
            Assert.Equal("German", languages.languageForCode("de").Display);
            Assert.Equal("*", languages.AutomaticLanguage.Code);
        }

        [Fact]
        public void LanguagePickerKeepsCodeSelectionAndLanguageInStep()
        {
            MainLoop.Run(() =>
            {
                var picker = new LanguagePicker();
                var changed = new List<string>();
                picker.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                // Setting the code selects the matching list item.
                picker.LanguageCode = "de";
                Assert.Equal("German", ((LanguageModel.Language)picker.SelectedItem).Display);
                // The other direction: choosing index 0 must update both SelectedLanguage and
                // LanguageCode.
                picker.SelectedIndex = 0;
                Assert.Same(picker.SelectedItem, picker.SelectedLanguage);
                Assert.Equal(picker.SelectedLanguage.Code, picker.LanguageCode);
                // An unknown code clears the selection but is still kept as the code, and
                // PropertyChanged is raised for both properties.
                picker.LanguageCode = "xx";
                Assert.Null(picker.SelectedItem);
                Assert.Equal("xx", picker.LanguageCode);
                Assert.Contains("LanguageCode", changed);
                Assert.Contains("SelectedLanguage", changed);
            });
        }
    }
}
