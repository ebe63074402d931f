/*
 * Shows the help HTML page for the current default language in a dialog's web view, falling back
 * to the English page when the localized one is missing.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GUI.Controls;
using GUI.Services;
using GUI.Services.AppInfo;
using GUI.Services.I18n;
using PCLExt.FileStorage;
using PCLExt.FileStorage.Folders;
using GUI.Enumerations;

using GUI;

namespace GUI.Dialogs 
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HelpDialog : ContentDialog {
		
		public HelpDialog () {
			this.InitializeComponent ();
			LoadHelpFiles();
		}

		public async void LoadHelpFiles ()
		{
			string lang = I18nManager.Current.GetDefaultLanguage();
			string path = MakePath(lang);
			var helpExists = await new ApplicationRootFolder().CheckExistsAsync(path);
			HelpView.ContentType = WebViewContentType.LocalFile;
			if (helpExists == ExistenceCheckResult.FileExists)
			{
				HelpView.Source = path;
			} 
			else
			{
				// English is used unchecked as the fallback.
				HelpView.Source = MakePath("en");
			}
		}

		string MakePath(string lang)
		{
			string path;
			if (Device.RuntimePlatform != Device.Android)
			{
				path = string.Format("Assets/Help/{0}/index.html", lang);
			} else
			{
				path = string.Format("Help/{0}/index.html", lang);
			}

			// Splitting on '/' lets PortablePath rejoin the parts with the platform separator,
			// e.g. "de" off Android yields Assets, Help, de, index.html.
			return PortablePath.Combine(
				path.Split('/'));
		}
	}
}
