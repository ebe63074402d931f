/*
 * The Forms application root. It sets up localized strings and the editor, then creates AppShell,
 * and passes sleep on to the shell.
 */
using GUI.Services.I18n;
using JustTranslate.Views;
using Xamarin.Forms;

namespace JustTranslate
{
    public class App : Application
    {
        public App()
        {
            I18nManager.Init(this, "Strings");
            TextEditor.Instance.Current.Setup();
            MainPage = new AppShell();
        }

        protected override void OnSleep()
        {
            AppShell.Current?.OnSleep();
        }
    }
}
