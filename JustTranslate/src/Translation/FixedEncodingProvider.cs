using System.Text;
using AngleSharp.Browser;

namespace JustTranslate.Translation {
	/// <summary>
	///     Fixed encoding UTF-8.
	/// </summary>
	internal class FixedEncodingProvider : IEncodingProvider {
		/// <summary>
		/// The locale is ignored, so documents without a declared charset are always decoded as
		/// UTF-8.
		/// </summary>
		public Encoding Suggest(string locale) => Encoding.UTF8;
	}
}
