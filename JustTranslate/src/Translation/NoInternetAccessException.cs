/*
 * A WebException whose message is the localized "Internet_TryAgain" library string, with an
 * English text passed as the default.
 */
using System.Net;
using GUI.Services.I18n;
using AngleSharp.Browser;

namespace JustTranslate.Translation {
	/// <summary>
	///     No internet access exception.
	/// </summary>
	class NoInternetAccessException : WebException {

		public NoInternetAccessException() : base(I18nManager.Current.GetLocalizeLibString("Internet_TryAgain", "Please check your internet connection or try again later.")) { }
	}
}
