/*
 * Three ready-made dialogs built on ContentDialog. Each one sets its title, buttons and content in
 * its constructor and takes its texts from I18nManager.Current, with an English fallback given at
 * each call.
 */
using GUI.Services.AppInfo;
using GUI.Services.I18n;
using Xamarin.Forms;

namespace GUI.Dialogs
{
    /// <summary>The end user licence agreement: Accept closes it with Primary, Decline with None.</summary>
    public class EulaDialog : ContentDialog
    {
        public EulaDialog()
        {
            var strings = I18nManager.Current;
            Title = strings.GetLocalizeLibString("Eula_Title", "End User License Agreement");
            // Accept is the primary button, so OpenAsync yields Primary; Decline is the cancel
            // button and yields None.
            PrimaryButtonText = strings.GetLocalizeLibString("Eula_Accept", "Accept");
            CancelButtonText = strings.GetLocalizeLibString("Eula_Decline", "Decline");
            // The fixed height of 300 makes a long licence text scroll inside the dialog. The
            // product name replaces {0} in the text.
            DialogContent = new ScrollView
            {
                HeightRequest = 300,
                Content = new Label { Text = string.Format(strings.GetLocalizeLibString("Eula_Text", "{0} is licensed, not sold. You may use this demo version to evaluate it."), AppInfo.ProductName) }
            };
        }
    }

    /// <summary>The product's name, version and build.</summary>
    public class AboutDialog : ContentDialog
    {
        public AboutDialog(Page owner)
        {
            // The product name fills the {0} of the localized title.
            Title = string.Format(I18nManager.Current.GetLocalizeLibString("About_Title", "About {0}"), AppInfo.ProductName);
            // With cancel hidden, only the primary button is left to close the dialog, and it
            // reads OK by default.
            IsCancelButtonVisible = false;
            DialogContent = new StackLayout
            {
                Children =
                {
                    new Label { Text = AppInfo.ProductName, FontAttributes = FontAttributes.Bold },
                    new Label { Text = $"Version {AppInfo.VersionString} ({AppInfo.BuildVersion})" },
                    new Label { Text = AppInfo.CopyrightString ?? "" }
                }
            };
        }
    }

    /// <summary>A short introduction to the product's first steps.</summary>
    public class FirstStepsDialog : ContentDialog
    {
        public FirstStepsDialog()
        {
            var strings = I18nManager.Current;
            Title = strings.GetLocalizeLibString("FirstSteps_Title", "First Steps");
            // As in AboutDialog, only the primary button is shown.
            IsCancelButtonVisible = false;
            DialogContent = new Label { Text = strings.GetLocalizeLibString("FirstSteps_Text", "1. Choose the languages.\n2. Type or paste your text into the upper editor.\n3. Click Translate.") };
        }
    }
}
