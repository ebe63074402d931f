/*
 * Builds a catalog of languages, each with a localized name, a language code and a flag image
 * file, exposed through a lazily created shared instance. Display names are looked up from
 * I18nManager when the constructor runs, so they reflect whatever app language is active when
 * Current is first read. The list is sorted by that localized name and indexed by code in a
 * dictionary that also holds an extra Automatic entry with code "*". Callers read Languages or a
 * copy of it, and turn stored codes back into entries with languageForCode, which falls back to
 * English.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Resources;
using System.Globalization;
using System.Threading;
using GUI.Services.I18n;

namespace GUI.Models
{
	/// <summary>
	/// The nested Language, LanguageConverter and LanguageComp types live inside this class, so
	/// outside code names them as LanguageModel.Language and so on.
	/// </summary>
	public class LanguageModel
	{
		/// <summary>
		/// Filled only in the constructor; holds every entry of Languages plus AutomaticLanguage,
		/// so it has one more entry than the list.
		/// </summary>
		private Dictionary<string, Language> languageDictionary = null;

		/// <summary>
		/// PublicationOnly lets several threads run the constructor at once on first access, but
		/// only the first finished instance is stored and returned afterwards, and the rest are
		/// discarded. Exceptions are not cached in this mode, so a failing constructor throws again
		/// on each later read.
		/// </summary>
		private static readonly Lazy<LanguageModel> instance = new Lazy<LanguageModel>(() => { return new LanguageModel(); }, LazyThreadSafetyMode.PublicationOnly);
		/// <summary>
		/// The first read runs the constructor and with it all the I18nManager lookups.
		/// </summary>
		public static LanguageModel Current
		{
			get
			{
				return instance.Value;
			}
		}
		
		/// <summary>
		/// Sorted by localized Name and without AutomaticLanguage. The list object itself is handed
		/// out, so a caller that adds or removes items changes the shared catalog.
		/// </summary>
		public List<Language> Languages { get; private set; }
		/// <summary>
		/// Builds a new list on every read, so callers can reorder or filter it without touching
		/// Languages; the Language objects inside are the same instances.
		/// </summary>
		public List<Language> LanguagesCopy => new List<Language>(Languages);
		/// <summary>
		/// Code "*" and flag "--.png"; reachable through languageForCode("*") but never through
		/// Languages.
		/// </summary>
		public Language AutomaticLanguage { get; private set; }
		
		public LanguageModel()
		{
			var instance = I18nManager.Current;

			// Each name is looked up under a "Language_..." key, with an English string passed
			// alongside it.
			AutomaticLanguage = new Language(instance.GetLocalizeAppString("Language_Automatic", "Automatic"), "*", "--.png");

			// Codes must be unique because they become dictionary keys below. On UWP the
			// Chinese(Traditional) entry keeps code zh-TW but uses zh-HK.png as its flag; other
			// platforms use zh-TW.png.
			List<Language> languages = new List<Language>(){
				new Language(instance.GetLocalizeAppString("Language_Afrikaans", "Afrikaans"), "af", "af.png"),
				new Language(instance.GetLocalizeAppString("Language_Albanian", "Albanian"), "sq", "sq.png"),
				new Language(instance.GetLocalizeAppString("Language_Amharic", "Amharic"), "am", "am.png"),
				new Language(instance.GetLocalizeAppString("Language_Arabic", "Arabic"), "ar", "ar.png"),
				new Language(instance.GetLocalizeAppString("Language_Armenian", "Armenian"), "hy", "hy.png"),
				new Language(instance.GetLocalizeAppString("Language_Azerbaijani", "Azerbaijani"), "az", "az.png"),
				new Language(instance.GetLocalizeAppString("Language_Basque", "Basque"), "eu", "eu.png"),
				new Language(instance.GetLocalizeAppString("Language_Belarusian", "Belarusian"), "be", "be.png"),
				new Language(instance.GetLocalizeAppString("Language_Bengali", "Bengali"), "bn", "bn.png"),
				new Language(instance.GetLocalizeAppString("Language_Bosnian", "Bosnian"), "bs", "bs.png"),
				new Language(instance.GetLocalizeAppString("Language_Bulgarian", "Bulgarian"), "bg", "bg.png"),
				new Language(instance.GetLocalizeAppString("Language_Catalan", "Catalan"), "ca", "ca.png"),
				new Language(instance.GetLocalizeAppString("Language_Cebuano", "Cebuano"), "ceb", "ceb.png"),
				new Language(instance.GetLocalizeAppString("Language_Chichewa", "Chichewa"), "ny", "ny.png"),
				new Language(instance.GetLocalizeAppString("Language_Chinese_Simplified", "Chinese(Simplified)"), "zh-CN", "zh-CN.png"),
				Device.RuntimePlatform == Device.UWP ?        
				new Language(instance.GetLocalizeAppString("Language_Chinese_Traditional", "Chinese(Traditional)"), "zh-TW", "zh-HK.png")
					:
				new Language(instance.GetLocalizeAppString("Language_Chinese_Traditional", "Chinese(Traditional)"), "zh-TW", "zh-TW.png"),
				new Language(instance.GetLocalizeAppString("Language_Corsican", "Corsican"), "co", "co.png"),
				new Language(instance.GetLocalizeAppString("Language_Croatian", "Croatian"), "hr", "hr.png"),
				new Language(instance.GetLocalizeAppString("Language_Czech", "Czech"), "cs", "cs.png"),
				new Language(instance.GetLocalizeAppString("Language_Danish", "Danish"), "da", "da.png"),
				new Language(instance.GetLocalizeAppString("Language_Dutch", "Dutch"), "nl", "nl.png"),
				new Language(instance.GetLocalizeAppString("Language_English", "English"), "en", "en.png"),
				new Language(instance.GetLocalizeAppString("Language_Esperanto", "Esperanto"), "eo", "eo.png"),
				new Language(instance.GetLocalizeAppString("Language_Estonian", "Estonian"), "et", "et.png"),
				new Language(instance.GetLocalizeAppString("Language_Filipino", "Filipino"), "tl", "tl.png"),
				new Language(instance.GetLocalizeAppString("Language_Finnish", "Finnish"), "fi", "fi.png"),
				new Language(instance.GetLocalizeAppString("Language_French", "French"), "fr", "fr.png"),
				new Language(instance.GetLocalizeAppString("Language_Frisian", "Frisian"), "fy", "fy.png"),
				new Language(instance.GetLocalizeAppString("Language_Galician", "Galician"), "gl", "gl.png"),
				new Language(instance.GetLocalizeAppString("Language_Georgian", "Georgian"), "ka", "ka.png"),
				new Language(instance.GetLocalizeAppString("Language_German", "German"), "de", "de.png"),
				new Language(instance.GetLocalizeAppString("Language_Greek", "Greek"), "el", "el.png"),
				new Language(instance.GetLocalizeAppString("Language_Gujarati", "Gujarati"), "gu", "gu.png"),
				new Language(instance.GetLocalizeAppString("Language_Haitian_Creole", "Haitian Creole"), "ht", "ht.png"),
				new Language(instance.GetLocalizeAppString("Language_Hausa", "Hausa"), "ha", "ha.png"),
				new Language(instance.GetLocalizeAppString("Language_Hawaiian", "Hawaiian"), "haw", "haw.png"),
				new Language(instance.GetLocalizeAppString("Language_Hebrew", "Hebrew"), "iw", "iw.png"),
				new Language(instance.GetLocalizeAppString("Language_Hindi", "Hindi"), "hi", "hi.png"),
				new Language(instance.GetLocalizeAppString("Language_Hmong", "Hmong"), "hmn", "hmn.png"),
				new Language(instance.GetLocalizeAppString("Language_Hungarian", "Hungarian"), "hu", "hu.png"),
				new Language(instance.GetLocalizeAppString("Language_Icelandic", "Icelandic"), "is", "is.png"),
				new Language(instance.GetLocalizeAppString("Language_Igbo", "Igbo"), "ig", "ig.png"),
				new Language(instance.GetLocalizeAppString("Language_Indonesian", "Indonesian"), "id", "id.png"),
				new Language(instance.GetLocalizeAppString("Language_Irish", "Irish"), "ga", "ga.png"),
				new Language(instance.GetLocalizeAppString("Language_Italian", "Italian"), "it", "it.png"),
				new Language(instance.GetLocalizeAppString("Language_Japanese", "Japanese"), "ja", "ja.png"),
				new Language(instance.GetLocalizeAppString("Language_Javanese", "Javanese"), "jw", "jw.png"),
				new Language(instance.GetLocalizeAppString("Language_Kannada", "Kannada"), "kn", "kn.png"),
				new Language(instance.GetLocalizeAppString("Language_Kazakh", "Kazakh"), "kk", "kk.png"),
				new Language(instance.GetLocalizeAppString("Language_Khmer", "Khmer"), "km", "km.png"),
				new Language(instance.GetLocalizeAppString("Language_Korean", "Korean"), "ko", "ko.png"),
				new Language(instance.GetLocalizeAppString("Language_Kurdish", "Kurdish"), "ku", "ku.png"),
				new Language(instance.GetLocalizeAppString("Language_Kyrgyz", "Kyrgyz"), "ky", "ky.png"),
				new Language(instance.GetLocalizeAppString("Language_Lao", "Lao"), "lo", "lo.png"),
				new Language(instance.GetLocalizeAppString("Language_Latin", "Latin"), "la", "la.png"),
				new Language(instance.GetLocalizeAppString("Language_Latvian", "Latvian"), "lv", "lv.png"),
				new Language(instance.GetLocalizeAppString("Language_Lithuanian", "Lithuanian"), "lt", "lt.png"),
				new Language(instance.GetLocalizeAppString("Language_Luxembourgish", "Luxembourgish"), "lb", "lb.png"),
				new Language(instance.GetLocalizeAppString("Language_Macedonian", "Macedonian"), "mk", "mk.png"),
				new Language(instance.GetLocalizeAppString("Language_Malagasy", "Malagasy"), "mg", "mg.png"),
				new Language(instance.GetLocalizeAppString("Language_Malay", "Malay"), "ms", "ms.png"),
				new Language(instance.GetLocalizeAppString("Language_Malayalam", "Malayalam"), "ml", "ml.png"),
				new Language(instance.GetLocalizeAppString("Language_Maltese", "Maltese"), "mt", "mt.png"),
				new Language(instance.GetLocalizeAppString("Language_Maori", "Maori"), "mi", "mi.png"),
				new Language(instance.GetLocalizeAppString("Language_Marathi", "Marathi"), "mr", "mr.png"),
				new Language(instance.GetLocalizeAppString("Language_Mongolian", "Mongolian"), "mn", "mn.png"),
				new Language(instance.GetLocalizeAppString("Language_Burmese", "Burmese"), "my", "my.png"),
				new Language(instance.GetLocalizeAppString("Language_Nepali", "Nepali"), "ne", "ne.png"),
				new Language(instance.GetLocalizeAppString("Language_Norwegian", "Norwegian"), "no", "no.png"),
				new Language(instance.GetLocalizeAppString("Language_Pashto", "Pashto"), "ps", "ps.png"),
				new Language(instance.GetLocalizeAppString("Language_Persian", "Persian"), "fa", "fa.png"),
				new Language(instance.GetLocalizeAppString("Language_Polish", "Polish"), "pl", "pl.png"),
				new Language(instance.GetLocalizeAppString("Language_Portuguese", "Portuguese"), "pt", "pt.png"),
				new Language(instance.GetLocalizeAppString("Language_Punjabi", "Punjabi"), "pa", "pa.png"),
				new Language(instance.GetLocalizeAppString("Language_Romanian", "Romanian"), "ro", "ro.png"),
				new Language(instance.GetLocalizeAppString("Language_Russian", "Russian"), "ru", "ru.png"),
				new Language(instance.GetLocalizeAppString("Language_Samoan", "Samoan"), "sm", "sm.png"),
				new Language(instance.GetLocalizeAppString("Language_Scots_Gaelic", "Scots Gaelic"), "gd", "gd.png"),
				new Language(instance.GetLocalizeAppString("Language_Serbian", "Serbian"), "sr", "sr.png"),
				new Language(instance.GetLocalizeAppString("Language_Sesotho", "Sesotho"), "st", "st.png"),
				new Language(instance.GetLocalizeAppString("Language_Shona", "Shona"), "sn", "sn.png"),
				new Language(instance.GetLocalizeAppString("Language_Sindhi", "Sindhi"), "sd", "sd.png"),
				new Language(instance.GetLocalizeAppString("Language_Sinhala", "Sinhala"), "si", "si.png"),
				new Language(instance.GetLocalizeAppString("Language_Slovak", "Slovak"), "sk", "sk.png"),
				new Language(instance.GetLocalizeAppString("Language_Slovenian", "Slovenian"), "sl", "sl.png"),
				new Language(instance.GetLocalizeAppString("Language_Somali", "Somali"), "so", "so.png"),
				new Language(instance.GetLocalizeAppString("Language_Spanish", "Spanish"), "es", "es.png"),
				new Language(instance.GetLocalizeAppString("Language_Sundanese", "Sundanese"), "su", "su.png"),
				new Language(instance.GetLocalizeAppString("Language_Swahili", "Swahili"), "sw", "sw.png"),
				new Language(instance.GetLocalizeAppString("Language_Swedish", "Swedish"), "sv", "sv.png"),
				new Language(instance.GetLocalizeAppString("Language_Tajik", "Tajik"), "tg", "tg.png"),
				new Language(instance.GetLocalizeAppString("Language_Tamil", "Tamil"), "ta", "ta.png"),
				new Language(instance.GetLocalizeAppString("Language_Telugu", "Telugu"), "te", "te.png"),
				new Language(instance.GetLocalizeAppString("Language_Thai", "Thai"), "th", "th.png"),
				new Language(instance.GetLocalizeAppString("Language_Turkish", "Turkish"), "tr", "tr.png"),
				new Language(instance.GetLocalizeAppString("Language_Ukrainian", "Ukrainian"), "uk", "uk.png"),
				new Language(instance.GetLocalizeAppString("Language_Urdu", "Urdu"), "ur", "ur.png"),
				new Language(instance.GetLocalizeAppString("Language_Uzbek", "Uzbek"), "uz", "uz.png"),
				new Language(instance.GetLocalizeAppString("Language_Vietnamese", "Vietnamese"), "vi", "vi.png"),
				new Language(instance.GetLocalizeAppString("Language_Welsh", "Welsh"), "cy", "cy.png"),
				new Language(instance.GetLocalizeAppString("Language_Xhosa", "Xhosa"), "xh", "xh.png"),
				new Language(instance.GetLocalizeAppString("Language_Yiddish", "Yiddish"), "yi", "yi.png"),
				new Language(instance.GetLocalizeAppString("Language_Yoruba", "Yoruba"), "yo", "yo.png"),
				new Language(instance.GetLocalizeAppString("Language_Zulu", "Zulu"), "zu", "zu.png")
			};

			// string.CompareTo compares under the current culture, so the order follows the
			// localized names. For example, if the German name comes back as "Deutsch", it sorts
			// among the D entries instead of the G entries.
			languages.Sort(new LanguageComp());

			// Assigned only after sorting, so readers never see the unsorted order.
			Languages = languages;

			languageDictionary = new Dictionary<string, Language>();
			foreach (var lang in languages)
			{
				// Dictionary.Add throws on a repeated key, so adding an entry whose Code repeats
				// another one makes construction fail, and every read of Current then throws.
				languageDictionary.Add(lang.Code, lang);
			}
			// Added last and kept out of Languages, so "*" resolves only through the dictionary.
			languageDictionary.Add(AutomaticLanguage.Code, AutomaticLanguage);
		}

		/// <summary>
		/// Lookup is exact and case-sensitive under the default string comparer. For example, "de"
		/// returns German and "*" returns AutomaticLanguage, while "DE" or "xx" return the English
		/// entry. A null code makes TryGetValue throw ArgumentNullException.
		/// </summary>
		public Language languageForCode(string languageCode)
		{
			if (!languageDictionary.TryGetValue(languageCode, out var language))
			{
				// "en" is in the list above, so this fallback finds the English entry; the result
				// would be null only if that entry were removed.
				languageDictionary.TryGetValue("en", out language);
			}
			return language;
		}

        /// <summary>
        /// All properties have private setters and are set once by the constructor, so an entry
        /// does not change after creation.
        /// </summary>
        public class Language
        {
            public string Name { get; private set; }

            /// <summary>
            /// Recomputed from Name on every read; "HAITIAN CREOLE" becomes "Haitian Creole".
            /// </summary>
            public string Display => ToTitleCase(Name);

            /// <summary>
            /// Flag "de.png" gives "/Assets/Flags/de.png", and AutomaticLanguage gives
            /// "/Assets/Flags/--.png".
            /// </summary>
            public string ImageSource => "/Assets/Flags/" + Flag;

			/// <summary>
			/// Key for languageForCode and the model's dictionary; "*" belongs to
			/// AutomaticLanguage.
			/// </summary>
			public string Code { get; private set; }

            /// <summary>
            /// Bare file name with extension; ImageSource prepends the folder.
            /// </summary>
            public string Flag { get; private set; }

			public Language(string name, string code, string flag)
            {
                Name = name;
                Code = code;
                Flag = flag;
            }

            /// <summary>
            /// Splits on single spaces only, upper-cases the first character of each piece and
            /// lower-cases the rest. So "Chinese(Simplified)" becomes "Chinese(simplified)",
            /// because the part in parentheses is not a separate word.
            /// </summary>
            private string ToTitleCase(string str)
            {
                // ToLower here and TextInfo below both follow the current culture, so results can
                // differ by locale, as with the dotted and dotless i in Turkish.
                string[] words = str.ToLower().Split(' ');
                string ret = "";

                // Marks the first word, so a space goes only between words and never before the
                // first one.
                bool init = true;
                foreach (var item in words)
                {
                    if (!init)
                        ret += " ";
                    else
                        init = false;

                    ret += CultureInfo.CurrentCulture.TextInfo.ToUpper(item.Substring(0, 1));
                    // For a one-letter word, Substring(1, 0) yields an empty string, so the word
                    // stays a single capital letter.
                    ret += CultureInfo.CurrentCulture.TextInfo.ToLower(item.Substring(1, item.Length - 1));
                }
                return ret;
            }
        }

        /// <summary>
        /// Passes the bound value through as a string: a null value comes back as null, and a value
        /// that is not a string makes the cast throw InvalidCastException.
        /// </summary>
        public class LanguageConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return (String)value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        public class LanguageComp : IComparer<Language>
        {
            /// <summary>
            /// Orders by Name using culture-sensitive CompareTo. The constructor's List.Sort is not
            /// stable, so entries with equal names may end up in any relative order.
            /// </summary>
            public int Compare(Language x, Language y)
            {
                return x.Name.CompareTo(y.Name);
            }
        }
    }
}
