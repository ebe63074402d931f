/*
 * Shows the product name in bold and, below it, "Version" with the version string and the build in
 * parentheses.
 */
using GUI.Services.AppInfo;
using Xamarin.Forms;

namespace JustTranslate.Views
{
    public class AboutPage : ContentPage
    {
        public AboutPage()
        {
            Title = "About";
            Content = new StackLayout
            {
                Padding = 20,
                Children =
                {
                    new Label { Text = AppInfo.ProductName, FontAttributes = FontAttributes.Bold },
                    new Label { Text = $"Version {AppInfo.VersionString} ({AppInfo.BuildVersion})" }
                }
            };
        }
    }
}
