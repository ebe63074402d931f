/*
 * Checks the spelling of editor text for web callbacks, using Hunspell word lists
 * (WeCantSpell.Hunspell) read from the application's Assets/Dictionaries folder, plus a
 * per-language ignore list kept as wordlist.txt in a local folder named after the language code.
 * The constructor selects "en", and ChangeLanguage loads the .dic/.aff pair before reading the
 * ignore list. Each callback decodes base64 UTF-8 input and splits text on spaces and tabs. It
 * then trims words with PureWord, skips ignored words and returns JSON with start and end
 * character offsets of unknown words. When WordList is null, the checks report no errors and
 * FindSuggestions returns an empty list.
 */
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using System.IO;
using PCLExt.FileStorage;
using PCLExt.FileStorage.Folders;
using Newtonsoft.Json;

using System.Text;
using System.Text.RegularExpressions;
using WeCantSpell.Hunspell;
using System.Reactive.Subjects;
using jalada.Components.GUI;
using FileAccess = PCLExt.FileStorage.FileAccess;

namespace TextEditor
{
	[HasWebCallbacks]
	public class SpellChecker
	{
		private Subject<object> callCounts;
		private int callCount;

		/// <summary>
		/// Null means spell checking is off, either for language "*" or because the dictionary
		/// files were missing or failed to load; every callback tests it before use.
		/// </summary>
		private WordList WordList { get; set;}
		public object RegExp{ get; private set; }
		/// <summary>
		/// Set at the start of loading, before any file is read, so it names the requested language
		/// even when loading fails; AddToIgnoreList also uses it as the folder name.
		/// </summary>
		public string IsoCode { get; set; }
		public List<string> IgnoreList { get; set; }


		public SpellChecker ()
		{
			callCounts = new Subject<object> ();
			// ChangeLanguage is async void, so the constructor returns before the dictionary is
			// read, and IgnoreList stays null until loading finishes.
			ChangeLanguage ("en");
		}

		public async void ChangeLanguage (string newLanguage)
		{	
			// Asking for the current language again reloads neither the dictionary nor the ignore
			// list, which is read once the dictionary is loaded.
			if (IsoCode != newLanguage) {
				// The dictionary is awaited first because LoadIgnoreList reads the file only when
				// WordList is set.
				await InitDictionaryAsync (newLanguage);
				LoadIgnoreList (newLanguage);
			}
		}

		/// <summary>
		/// Both {isoCode}.dic and {isoCode}.aff must exist. If the Assets/Dictionaries folder
		/// itself is absent, WordList keeps its earlier value.
		/// </summary>
		private async Task InitDictionaryAsync (string isoCode)
		{
			try {
				IsoCode = isoCode;
				if (isoCode != "*") {
					var rootFolder = new ApplicationRootFolder ();
					var assetFolder = PortablePath.Combine ("Assets", "Dictionaries");
					var existResult = await rootFolder.CheckExistsAsync (assetFolder);
					if (existResult == ExistenceCheckResult.FolderExists) {
						IFolder folder = await rootFolder.CreateFolderAsync (assetFolder, CreationCollisionOption.OpenIfExists);
						var dictionaryname = string.Format ("{0}.dic", isoCode);
						var affixname = string.Format ("{0}.aff", isoCode);

						existResult = await folder.CheckExistsAsync (dictionaryname);
						if (existResult == ExistenceCheckResult.FileExists) {
							// The affix file is checked only when the dictionary exists, so the
							// test below passes only if both files are present; for example,
							// en.dic alone gives a null WordList.
							existResult = await folder.CheckExistsAsync (affixname);
						}
						if (existResult == ExistenceCheckResult.FileExists) {
							var dictionaryFile = await folder.CreateFileAsync (dictionaryname, CreationCollisionOption.OpenIfExists);
							var affixFile = await folder.CreateFileAsync (affixname, CreationCollisionOption.OpenIfExists);
							var dictionaryStream = await dictionaryFile.OpenAsync (FileAccess.Read);
							var affixStream = await affixFile.OpenAsync (FileAccess.Read);
							WordList = WordList.CreateFromStreams (dictionaryStream, affixStream);
							dictionaryStream.Dispose ();
							affixStream.Dispose ();
							dictionaryStream = null;
							dictionaryFile = null;
							affixFile = null;
						} else
							WordList = null;
						folder = null;
						dictionaryname = null;
						affixname = null;
					}
					rootFolder = null;
					assetFolder = null;
				} else {
					WordList = null;
				}

			} catch (Exception) {
				// Any exception while reading leaves checking turned off rather than propagating
				// to the async void caller.
				WordList = null;
			}
		}

		/// <summary>
		/// Reads each non-blank line of the language's wordlist.txt. The list is built locally and
		/// assigned at the end, so callers keep the old list until reading finishes; when no
		/// dictionary loaded, it becomes empty.
		/// </summary>
		private async void LoadIgnoreList (string isoCode)
		{
			List<string> ignoreList = new List<string> ();
		
			if (WordList != null) {
				IFolder localFolder = new LocalRootFolder ();
				// Creates the language folder if absent.
				localFolder = await localFolder.CreateFolderAsync (isoCode, CreationCollisionOption.OpenIfExists);
				var existResult = await localFolder.CheckExistsAsync ("wordlist.txt");

				if (existResult == ExistenceCheckResult.FileExists) {
					IFile file = await localFolder.CreateFileAsync ("wordlist.txt", CreationCollisionOption.OpenIfExists);

					using (var ioStream = file.Open (FileAccess.Read)) {
						var reader = new StreamReader (ioStream);
						while (!reader.EndOfStream) {
							var line = await reader.ReadLineAsync ();
							if (!string.IsNullOrWhiteSpace (line))
								ignoreList.Add (line);
						}
						reader = null;
					}
				}
				localFolder = null;
			}
			IgnoreList = ignoreList;
		}

		// parameter value is base64 endcoded utf8 encoded string representing the line
		// result as JSON string;  {lineNumber:1, errors:2, positions:[[0,8],[25,35]]
		[WebCallback]
		public async Task<object> MisspelledParagraph (int no, String paragraph) {
			// Runs on the thread pool; positions are [start, end) offsets into the decoded string.
			return await Task<object> .Run(()=>{
			byte[] data = Convert.FromBase64String(paragraph);
			string utf8String = Encoding.UTF8.GetString(data, 0, data.Length);
			var result = new JsonParagraph ();
			result.LineNumber = no;
			result.Positions = new List<int[]> ();
		
			var errors = 0;
			var prevIdx = 0;
			if (WordList != null) {
				// Split also returns the captured space or tab as its own element, and the
				// whitespace check drops it. For example, "Hi, there!" yields "Hi", " ", "there!".
				// Words are trimmed and checked against the ignore list as in MisspelledSection.
				foreach (var word in Regex.Split (utf8String, @"[^\p{L}]*(\p{Z}|\t)[^\p{L}]*", RegexOptions.IgnorePatternWhitespace)) {
					String pureWord = PureWord (word);
					if (!string.IsNullOrWhiteSpace (pureWord) && !IgnoreList.Contains (pureWord)) {
						if (!WordList.Check (pureWord)) {
							var indices = new int[2];
							// prevIdx is only a search start, so repeated words map to later
							// occurrences. For "teh cat teh", the first "teh" gives [0,3], and
							// prevIdx then grows to 3, 4, 7 and 8, so IndexOf finds the second at
							// [8,11].
							indices [0] = utf8String.IndexOf (pureWord, prevIdx); 
							indices [1] = indices [0] + pureWord.Length;
							result.Positions.Add (indices);
							errors++;
							prevIdx = indices [0] - word.IndexOf (pureWord);
						}
					}
					prevIdx += word.Length;
				}
			}
			// Errors always equals the number of entries in Positions.
			result.Errors = errors;
			return JsonConvert.SerializeObject (result);
			});
		}
		// parameter value is base64 encoded JSON Object {from:1,to:22,Textlines:['cmVnZXg=','dHdvIE9U'],
		// result as JSON list: [{lineNumber:1, errors:2, positions:[[0,8],[25,35]]}]
		[WebCallback]
		public async Task<object> MisspelledSection (String base64) {
			return await Task<object> .Run(()=>{
			var result = new List<JsonParagraph> ();
			byte[] data = Convert.FromBase64String(base64);
			var utf8String = Encoding.UTF8.GetString(data, 0, data.Length); 
			// Each entry in TextLines is a separate base64 string, and line numbers count up from
			// From, one per entry.
			var jsonRequest = JsonConvert.DeserializeObject<JsonTextSection>(utf8String);
			int lineNumber = jsonRequest.From;
			if (WordList != null) {
				foreach (String textLine in jsonRequest.TextLines) {
					data = Convert.FromBase64String(textLine);
					string textLineValue = Encoding.UTF8.GetString(data, 0, data.Length);
					var jsonParagraph = new JsonParagraph ();
					jsonParagraph.LineNumber = lineNumber++;
					jsonParagraph.Positions = new List<int[]> ();
					int errors = 0;
					int prevIdx = 0;
					foreach ( var word in Regex.Split(textLineValue, @"[^\p{L}]*(\p{Z}|\t)[^\p{L}]*", RegexOptions.IgnorePatternWhitespace)) 
					{
						if (!string.IsNullOrWhiteSpace (word))
						{
							String pureWord = PureWord (word); //remove special chars
							if(!string.IsNullOrWhiteSpace(pureWord) && !IgnoreList.Contains(pureWord)){
								var checkResult = WordList.CheckDetails(pureWord); //<-check the word
								// Forbidden results are not reported here, whereas
								// MisspelledParagraph relies only on Check's boolean.
								if(!checkResult.Correct && checkResult.Info != SpellCheckResultType.Forbidden){
									var indices = new int[2];
									indices [0] = textLineValue.IndexOf (pureWord, prevIdx);  //<-index in text until we find the whole word
									indices [1] = indices [0] + pureWord.Length; //<-end index in text
									jsonParagraph.Positions.Add (indices);
									errors++;
									// Back to the start of the untrimmed word, so the length added
									// below ends right after it.
									prevIdx = indices[0] - word.IndexOf (pureWord);
								}
							}
						}
						prevIdx += word.Length; //count always
					}
					jsonParagraph.Errors = errors;
					result.Add (jsonParagraph);
				}
			}
			return JsonConvert.SerializeObject (result);
			});
		}


		[WebCallback]
		public async Task<object> FindSuggestions (String base64) {
			var result = new List<String> ();
			byte[] data = Convert.FromBase64String(base64);
			var utf8String = Encoding.UTF8.GetString(data, 0, data.Length); 
			if (WordList != null) {
				// The decoded word is passed without PureWord trimming.
				foreach (string suggestion in WordList.Suggest(utf8String))
					result.Add (suggestion);
			}
			// The work is synchronous; Task.FromResult only wraps the JSON array.
			return await Task.FromResult(JsonConvert.SerializeObject (result));
		}

		[WebCallback]
		public async Task<object> AddToIgnoreList (String base64) {
			byte[] data = Convert.FromBase64String (base64);
			var utf8String = Encoding.UTF8.GetString (data, 0, data.Length); 
			if (!string.IsNullOrWhiteSpace (utf8String)) {
				// Trimmed the same way as the checked words, so the stored entry matches the
				// Contains lookups.
				var pureWord = PureWord (utf8String);
				if (!string.IsNullOrWhiteSpace (pureWord)) {	
					// Duplicates are not filtered. The whole list is written again into an emptied
					// file.
					IgnoreList.Add (pureWord);

					IFolder localFolder = new LocalRootFolder ();
					localFolder = await localFolder.CreateFolderAsync (IsoCode, CreationCollisionOption.OpenIfExists);

					IFile file = await localFolder.CreateFileAsync ("wordlist.txt", CreationCollisionOption.ReplaceExisting);

					using (var ioStream = file.Open (FileAccess.ReadAndWrite)) {
						using (var writer = new StreamWriter (ioStream)) {
							foreach (var line in IgnoreList) {
								writer.WriteLine (line);
							}
						}
					}
				}
			}
			// Callers always get null, whether or not a word was stored.
			return null;
		}

		/// <summary>
		/// Trims only at both ends, so inner apostrophes and hyphens stay: "(don't)," becomes
		/// "don't". Tabs are not trimmed.
		/// </summary>
		public string PureWord (string value) {
			var trimChars = new char[] { ' ', ',', ':', '+', '-', '&', '|', '!', '#', '$', '<', '>', '(', ')', '{', '}', '[', ']', '^', '"', '~', '%', '=', '*', '?', ':', '\\', '/', '%', '"', '.', '\'','~'};
			return value.Trim(trimChars);  
		}
	}
}
