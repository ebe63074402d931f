/*
 * Hosts a web-based code editor inside a Xamarin.Forms view and exposes its text, font, theme,
 * spell-check language and edit operations as bindable properties, commands and async document
 * queries. Every operation becomes a call on the page's cmDelegate object: CallDelegate runs
 * JavaScript on the main thread without waiting, and CallDelegateAsync also hands back the
 * script's string result. Property changes reach the page only after it reports its content
 * loaded, and at that point the current text, font and theme are sent together. Text arriving from
 * the model is copied into Text without being sent back to the page. Font, FontFamily, FontSize
 * and FontAttributes keep each other in step through their change handlers.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using GUI.Interfaces;
using Newtonsoft.Json;
using TextEditor;
using Xamarin.Forms;
using GUI.Printing;
using GUI.Controls;
using System.Windows.Input;
using GUI.Enumerations;
using GUI.Services;
using System.Collections.Generic;
using Newtonsoft.Json.Serialization;
using WeCantSpell.Hunspell;

namespace TextEditor {
	/// <summary>
	/// The view is its own edit-menu and print delegate, so menu and print code reach the editor
	/// through this one object.
	/// </summary>
	public class TextEditorView : ContentView, ITextDocument, IEditMenuController, IEditMenuDelegate, IPrintController, IPrintDelegate {
		/// <summary>
		/// OneWayToSource pushes the view itself, set at the end of the constructor, out to
		/// whatever binds Document.
		/// </summary>
		public static readonly BindableProperty DocumentProperty = BindableProperty.Create(propertyName: nameof(Document), returnType: typeof(ITextDocument), declaringType: typeof(TextEditorView), defaultBindingMode: BindingMode.OneWayToSource);
		/// <summary>
		/// A change re-targets the spell checker and, once the page is loaded, asks the page to
		/// re-check.
		/// </summary>
		public static readonly BindableProperty LanguageProperty = BindableProperty.Create(nameof(Language), typeof(string), typeof(TextEditorView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => OnLanguageChanged((TextEditorView)bindable, (string)oldValue, (string)newValue));
		/// <summary>
		/// TwoWay so edits made in the page flow back to the bound source through
		/// OnModelTextChanged.
		/// </summary>
		public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextEditorView), defaultBindingMode: BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => OnTextChanged((TextEditorView)bindable, (string)oldValue, (string)newValue));
		/// <summary>
		/// Font.Default is a sentinel: assigning it clears the three separate font properties back
		/// to their defaults.
		/// </summary>
		public static readonly BindableProperty FontProperty = BindableProperty.Create(propertyName: nameof(Font), returnType: typeof(Font), declaringType: typeof(TextEditorView), defaultValue: Font.Default, defaultBindingMode: BindingMode.OneWay, propertyChanged: OnFontPropertyChanged);

		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(
			propertyName: nameof(FontFamily),
			returnType: typeof(string),
			declaringType: typeof(TextEditorView),
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: TextEditorView.OnFontFamilyChanged
		);

		/// <summary>The bindable property for <see cref="FontSize"/>.</summary>
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
			propertyName: nameof(FontSize),
			returnType: typeof(double),
			declaringType: typeof(TextEditorView),
			defaultValue: -1.0,
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: TextEditorView.OnFontSizeChanged,
			defaultValueCreator: TextEditorView.FontSizeDefaultValueCreator
		);

		/// <summary>The bindable property for <see cref="FontAttributes"/>.</summary>
		public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(
			propertyName: nameof(FontAttributes),
			returnType: typeof(FontAttributes),
			declaringType: typeof(TextEditorView),
			defaultValue: FontAttributes.None,
			defaultBindingMode: BindingMode.OneWay,
			propertyChanged: OnFontAttributesChanged
		);
		/// <summary>
		/// Changing the theme sends its CodeMirror name to the page, which takes effect only after
		/// the page has loaded.
		/// </summary>
		public static readonly BindableProperty ThemeProperty = BindableProperty.Create(nameof(Theme), typeof(Themes), typeof(TextEditorView), Themes.Theme_Default, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => OnThemeChanged((TextEditorView)bindable, (Themes)oldValue, (Themes)newValue));
		/// <summary>
		/// Executed with the new text on every Text change, whether the change came from the page
		/// or from a binding.
		/// </summary>
		public static readonly BindableProperty TextChangedCommandProperty = BindableProperty.Create(
			nameof(TextChangedCommand),
			typeof(ICommand),
			typeof(TextEditorView),
			null,
			BindingMode.OneWay
		);

		public ITextDocument Document {
			get {
				return (ITextDocument)GetValue(DocumentProperty);
			}
			private set {
				SetValue(DocumentProperty, value);
			}
		}
		public string Language {
			get {
				return (string)GetValue(LanguageProperty);
			}
			set {
				SetValue(LanguageProperty, value);
			}
		}
		public string Text {
			get {
				return (string)GetValue(TextProperty);
			}
			set {
				SetValue(TextProperty, value);
			}
		}
		public Themes Theme {
			get {
				return (Themes)GetValue(ThemeProperty);
			}
			set {
				SetValue(ThemeProperty, value);
			}
		}

		public Font Font {
			get {
				return (Font)GetValue(FontProperty);
			}
			set {
				SetValue(FontProperty, value);
			}
		}
		public FontAttributes FontAttributes {
			get {
				return (FontAttributes)GetValue(FontAttributesProperty);
			}
			set {
				SetValue(FontAttributesProperty, value);
			}
		}
		public string FontFamily {
			get {
				return (string)GetValue(FontFamilyProperty);
			}
			set {
				SetValue(FontFamilyProperty, value);
			}
		}
		public double FontSize {
			get {
				return (double)GetValue(FontSizeProperty);
			}
			set {
				SetValue(FontSizeProperty, value);
			}
		}
		/// <summary>
		/// Each command wraps the matching On...Invoked handler, which ignores its parameter, so
		/// the public methods pass null.
		/// </summary>
		ICommand _undoCommand;
		public ICommand UndoCommand {
			get {
				return _undoCommand;
			}
		}
		public void Undo() {
			OnUndoInvoked(null);
		}
		ICommand _redoCommand;
		public ICommand RedoCommand {
			get {
				return _redoCommand;
			}
		}
		public void Redo() {
			OnRedoInvoked(null);
		}
		ICommand _cutCommand;
		public ICommand CutCommand {
			get {
				return _cutCommand;
			}
		}
		public void Cut() {
			OnCutInvoked(null);
		}
		ICommand _copyCommand;
		public ICommand CopyCommand {
			get {
				return _copyCommand;
			}
		}
		public void Copy() {
			OnCopyInvoked(null);
		}
		ICommand _pasteCommand;
		public ICommand PasteCommand {
			get {
				return _pasteCommand;
			}
		}
		public void Paste() {
			OnPasteInvoked(null);
		}
		ICommand _findCommand;
		public ICommand FindCommand {
			get {
				return _findCommand;
			}
		}

		ICommand _printCommand;
		public ICommand PrintCommand {
			get {
				return _printCommand;
			}
		}

		public void Find() {
			OnFindInvoked(null);
		}
		/// <summary>
		/// Replace has no command or handler of its own and goes straight to the page.
		/// </summary>
		public void Replace() {
			CallDelegate("replace");
		}
		public void Print() {
			OnPrintInvoked(null);
		}
		/// <summary>
		/// Becomes true on the first content-loaded event and stays true; the Update methods drop
		/// their calls while it is false.
		/// </summary>
		public bool IsInitialized { private set; get; } = false;
		/// <summary>
		/// Raised whenever the editor web view loses focus.
		/// </summary>
		public event EventHandler Completed;
		public event EventHandler TextChanged;

		public ICommand TextChangedCommand {
			get {
				return (ICommand)GetValue(TextChangedCommandProperty);
			}
			set {
				SetValue(TextChangedCommandProperty, value);
			}
		}

		/// <summary>
		/// When true the editor takes focus after loading and whenever it becomes enabled again.
		/// </summary>
		public bool IsDefaultResponder {
			get; set;
		}
		EditorView CodeMirror;
		private PrintContainer PrintContainer;
		bool _initialized = false;
		/// <summary>
		/// A child of the app container, so the singletons registered here belong to this view
		/// alone.
		/// </summary>
		private TinyIoC.TinyIoCContainer _container;
		private TextEditorModel _model;
		private WordList WordList { get; set; }
		/// <summary>
		/// The order matters: the container must be configured before the model and editor view are
		/// resolved from it.
		/// </summary>
		public TextEditorView() {
			_container = Instance.Current.Container.GetChildContainer();
			ConfigureContainer(_container);
			// Each of these assignments runs a font handler that rebuilds Font; UpdateFont does
			// nothing yet because the page is not loaded.
			FontAttributes = FontAttributes.None;
			FontSize = 12;
			FontFamily = "Arial";
			_model = _container.Resolve<TextEditorModel>();
			// The model reports page-side text and selection changes, which keep Text and the
			// selection fetch up to date.
			_model.TextChanged += OnModelTextChanged;
			_model.TextSelectionChanged += OnTextSelectionChangedAsync;
			_cutCommand = new Command(OnCutInvoked);
			_copyCommand = new Command(OnCopyInvoked);
			_pasteCommand = new Command(OnPasteInvoked);
			_redoCommand = new Command(OnRedoInvoked);
			_undoCommand = new Command(OnUndoInvoked);
			_findCommand = new Command(OnFindInvoked);
			_printCommand = new Command(OnPrintInvoked);
			AbsoluteLayout layout = new AbsoluteLayout();

			CodeMirror = _container.Resolve<EditorView>();
			CodeMirror.ContentType = WebViewContentType.Source;
			CodeMirror.OnContentLoaded += OnContentLoadedAsync;
			// With every flag proportional, the bounds (1, 0, 1, 1) stretch the editor over the
			// whole layout.
			AbsoluteLayout.SetLayoutBounds(CodeMirror, new Rectangle(1, 0, 1, 1));
			AbsoluteLayout.SetLayoutFlags(CodeMirror, AbsoluteLayoutFlags.All);
			layout.Children.Add(CodeMirror);
			PrintContainer = new PrintContainer();
			PrintContainer.BackgroundColor = Color.AliceBlue;
			// Only position is proportional, so the print container is an absolute 1 by 1 unit box
			// pinned to the bottom-right corner.
			AbsoluteLayout.SetLayoutFlags(PrintContainer, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
			AbsoluteLayout.SetLayoutBounds(PrintContainer, new Rectangle(1, 1, 1, 1));
			layout.Children.Add(PrintContainer);
			Content = layout;
			// The print service receives the container here, before any print call can reach it.
			DependencyService.Get<IPrintService>().InitPrintService(PrintContainer);
			// Loading the page and hooking focus events are deferred to the main thread, after the
			// constructor returns.
			Device.BeginInvokeOnMainThread(() => {
				CodeMirror.Source = Instance.Current.EditorPage;

				CodeMirror.Unfocused += OnUnfocused;
				CodeMirror.Focused += OnFocused;
				// On Android only, the enabled state and focus are also queued to the page
				// straight after the source is set.
				if(Device.RuntimePlatform == Device.Android) {
					CallDelegate("setEnabled", IsEnabled);
					CallDelegate("setFocus");
				}
			});


			Document = this;
		}

		void OnFocused(object sender, FocusEventArgs e) {
		}
		/// <summary>
		/// Native focus is toggled off and on, then after 200 ms the page is asked to focus its
		/// editor as well.
		/// </summary>
		public async void SetFocusAsync() {
			CodeMirror.Unfocus();
			CodeMirror.Focus();

			await Task.Delay(200);
			Device.BeginInvokeOnMainThread(() => CallDelegate("setFocus"));


		}
		/// <summary>
		/// The fetched selection text is awaited and then discarded.
		/// </summary>
		private async void OnTextSelectionChangedAsync(object sender, Selections e) {
			await GetSelectionAsync();
		}
		public IEditMenuDelegate GetEditDelegate() {
			return this;
		}

		public IPrintDelegate GetPrintDelegate() {
			return this;
		}
		/// <summary>
		/// Registers per-view singletons, a JsonSerializer using UnderscoreContractResolver, and
		/// the web callback types reported by the repository.
		/// </summary>
		void ConfigureContainer(TinyIoC.TinyIoCContainer container) {
			container.Register<EditorView>().AsSingleton();
			container.Register<TextEditorModel>().AsSingleton();
			container.Register<SpellChecker>().AsSingleton();
			JsonSerializer jsonSerializer = new JsonSerializer {
				ContractResolver = new UnderscoreContractResolver(),
			};
			container.Register<JsonSerializer>(jsonSerializer);

			WebCallbackRepository repository = new WebCallbackRepository(container);
			container.Register<WebCallbackRepository>(repository);

			RegisterWebCallbacks(container, repository.HasWebCallbackTypes);
			container.Resolve<WebCallbackRepository>().Autodiscover();
		}
		/// <summary>
		/// A type that can already be resolved keeps its existing registration; only the rest are
		/// added as singletons.
		/// </summary>
		void RegisterWebCallbacks(TinyIoC.TinyIoCContainer container, IEnumerable<Type> types) {
			foreach(var type in types) {
				if(!container.CanResolve(type)) {
					container.Register(type).AsSingleton();
				}
			}
		}
		public async Task<string> GetRangeAsync(int startline, int startColumn, int endline, int endColumn) {
			return await CallDelegateAsync("getRange", startline, startColumn, endline, endColumn);
		}
		public async Task<string> GetRangeAsync(Selection selection) {
			return await CallDelegateAsync("getRange", selection.Start.Line, selection.Start.Column, selection.End.Line, selection.End.Column);
		}

		public void ReplaceRange(string replacement, int startline, int startColumn, int endline, int endColumn) {
			CallDelegate("replaceRange", replacement, startline, startColumn, endline, endColumn);
		}
		/// <summary>
		/// int.MaxValue as the end column asks the page for everything from column 0 to the end of
		/// line n.
		/// </summary>
		public async Task<string> GetLineAsync(int n) {
			return await CallDelegateAsync("getRange", n, 0, n, int.MaxValue);
		}
		public async Task<string> FirstLineAsync() {
			return await CallDelegateAsync("getFirstLine");
		}
		public async Task<string> LastLineAsync() {
			return await CallDelegateAsync("getLastLine");
		}

		/// <summary>
		/// Returns -1 when the page's reply does not parse as an integer, for example an empty or
		/// null result.
		/// </summary>
		public async Task<int> LineCountAsync() {
			string result = await CallDelegateAsync("getLineCount");

			if(int.TryParse(result, out var count)) {
				return count;
			}

			return -1;
		}
		void OnPrintInvoked(object p) {
			CallDelegate("print");
		}
		void OnCutInvoked(object obj) {
			CopyToClipboardAsync("cut");
		}

		public void OnCopyInvoked(object obj) {
			CopyToClipboardAsync("copy");
		}

		public void OnPasteInvoked(object obj) {
			// Sends an empty string when there is no clipboard service or it holds no text.
			CallDelegate("paste", DependencyService.Get<IClipboard>()?.GetText() ?? "");
		}

		/// <summary>The page hands the cut or copied text back; it goes to the desktop's clipboard.</summary>
		async void CopyToClipboardAsync(string function) {
			var text = await CallDelegateAsync(function);
			// An empty reply means nothing was cut or copied, so the clipboard keeps its earlier
			// contents.
			if(!string.IsNullOrEmpty(text)) {
				DependencyService.Get<IClipboard>()?.SetText(text);
			}
		}

		public void OnUndoInvoked(object obj) {
			CallDelegate("undo");
		}

		public void OnRedoInvoked(object obj) {
			CallDelegate("redo");
		}

		void OnFindInvoked(object p) {
			CallDelegate("find");
		}
		public void Delete() {
			CallDelegate("delete");
		}
		public void SelectAll() {
			CallDelegate("selectAll");
		}


		public async Task<string> GetSelectionAsync() {

			return await CallDelegateAsync("getSelection");
		}
		public void ReplaceSelection(string replacement) {
			CallDelegate("replaceSelection", replacement);
		}
		/// <summary>
		/// Same page call as ReplaceSelection: with no selection the text goes in at the cursor.
		/// </summary>
		public void InsertText(string text) {
			CallDelegate("replaceSelection", text);
		}
		/// <summary>
		/// Runs on each content load: callbacks are set up only the first time, but text, font and
		/// theme are re-sent every time because earlier updates were dropped while the page was not
		/// ready.
		/// </summary>
		private async void OnContentLoadedAsync(object sender, EventArgs e) {
			if(!IsInitialized) {
				CodeMirror.SetupCallbacks();
			}
			IsInitialized = true;
			UpdateText(Text);
			UpdateFont(Font);
			UpdateTheme(Theme);
			Device.BeginInvokeOnMainThread(async () => await CodeMirror.InjectJavascriptAsync("startSpellCheck(cm);"));
			// The one-shot timer returns false so it fires once, focusing the view 1500 ms after
			// load.
			if(IsDefaultResponder) {
				Device.StartTimer(TimeSpan.FromMilliseconds(1500), () => {
					Device.BeginInvokeOnMainThread(() => Focus());
					return false;
				});
			}
		}
		/// <summary>
		/// The task completes only after the script has run on the main thread; its result is the
		/// raw string the web view returns.
		/// </summary>
		Task<string> CallDelegateAsync(string function, params object[] args) {
			var tcs = new TaskCompletionSource<string>();

			Device.BeginInvokeOnMainThread(async () => {

				// Serialising the arguments as a JSON array and stripping the brackets yields a
				// JavaScript argument list; for args ("x", 1) the array ["x",1] becomes "x",1 and
				// the script cmDelegate.f("x",1);, while no args give [] and then an empty list.
				var parameters = JsonConvert.SerializeObject(args);
				parameters = parameters.Remove(0, 1);
				parameters = parameters.Remove(parameters.Length - 1);
				string javascript = $"cmDelegate.{function}({parameters});";
				string result = await CodeMirror.InjectJavascriptAsync(javascript);
				tcs.SetResult(result);
			});
			return tcs.Task;

		}
		/// <summary>
		/// Fire-and-forget twin of CallDelegateAsync: same script, but the result is not awaited by
		/// the caller.
		/// </summary>
		void CallDelegate(string function, params object[] args) {
			Device.BeginInvokeOnMainThread(
				async () => {
					var parameters = JsonConvert.SerializeObject(args);
					parameters = parameters.Remove(0, 1);
					parameters = parameters.Remove(parameters.Length - 1);
					string javascript = $"cmDelegate.{function}({parameters});";
					await CodeMirror.InjectJavascriptAsync(javascript);
				}

			);
		}
		void UpdateText(string text) {
			if(!IsInitialized) {
				return;
			}
			// Null becomes an empty string so the page receives a string rather than JSON null.
			if(String.IsNullOrEmpty(text)) {
				text = "";
			}
			CallDelegate("setText", text);
		}
		void UpdateFont(Font font) {
			if(!IsInitialized) {
				return;
			}

			// The Font value is serialised to JSON as the page's argument.
			CallDelegate("setFont", font);
		}
		void UpdateTheme(Themes theme) {
			if(!IsInitialized) {
				return;
			}
			CallDelegate("setTheme", theme.GetCodeMirrorString());
		}
		/// <summary>
		/// Before the page has loaded only the checker's language changes; after that, 500 ms later
		/// the page is told to invalidate.
		/// </summary>
		async void ChangeSpellCheckerLanguageAsync(string newLanguage) {
			_container.Resolve<SpellChecker>().ChangeLanguage(newLanguage);
			if(IsInitialized) {
				await Task.Delay(500);
				CallDelegate("invalidate", "");
			}
		}
		void OnUnfocused(object sender, FocusEventArgs e) {
			var handler = Completed;
			if(handler != null) {
				handler(this, EventArgs.Empty);
			}
		}
		void ShowAlert(string message) {

			Application.Current.MainPage.DisplayAlert("Message", message, "Ok");
		}
		/// <summary>
		/// Supplies the platform's default Editor size when FontSize is first read, ahead of the
		/// declared -1.0.
		/// </summary>
		static object FontSizeDefaultValueCreator(BindableObject bindable) {
			return Device.GetNamedSize(NamedSize.Default, typeof(Editor));
		}
		/// <summary>
		/// Mirrors IsEnabled to both the web view and the page, and refocuses a default responder
		/// when it becomes enabled.
		/// </summary>
		protected override void OnPropertyChanged([CallerMemberName] String propertyName = null) {
			if(propertyName == IsEnabledProperty.PropertyName) {
				CodeMirror.IsEnabled = IsEnabled;
				CallDelegate("setEnabled", IsEnabled);
				if(IsEnabled && IsDefaultResponder) {
					SetFocusAsync();
				}
			}
			base.OnPropertyChanged(propertyName);
		}
		private void OnModelTextChanged(object sender, TextChangedObject e) {
			var model = (TextEditorModel)sender;
			// The flag keeps OnTextChanged from sending this text back to the page as setText,
			// while TextChanged and the command still fire.
			_ignoreTextChanges = true;
			Text = model.Text;
			_ignoreTextChanges = false;
		}
		bool _ignoreTextChanges = false;
		/// <summary>
		/// Static handler for TextProperty; the guard flag is read from the instance that raised
		/// the change.
		/// </summary>
		static void OnTextChanged(TextEditorView bindable, string oldValue, string newValue) {
			if(!bindable._ignoreTextChanges) {
				bindable.UpdateText(newValue);
			}
			var handler = bindable.TextChanged;
			if(handler != null) {
				handler(bindable, EventArgs.Empty);
			}
			var command = bindable.TextChangedCommand;
			if(command != null) {
				command.Execute(newValue);
			}
		}
		static void OnLanguageChanged(TextEditorView bindable, string oldValue, string newValue) {
			bindable.ChangeSpellCheckerLanguageAsync(newValue);
		}
		/// <summary>
		/// Splits a Font into the three separate properties, and every path ends by sending the
		/// font to the page.
		/// </summary>
		static void OnFontPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
			var font = (Font)newValue;

			if(font == Font.Default) {
				bindable.ClearValue(FontFamilyProperty);
				bindable.ClearValue(FontSizeProperty);
				bindable.ClearValue(FontAttributesProperty);
			}
			else {
				bindable.SetValue(FontFamilyProperty, font.FontFamily);
				// A named size is turned into a number for this view's type before it is stored in
				// FontSize.
				if(font.UseNamedSize) {
					bindable.SetValue(FontSizeProperty, Device.GetNamedSize(font.NamedSize, bindable.GetType(), true));
				}
				else {
					bindable.SetValue(FontSizeProperty, font.FontSize);
				}
				bindable.SetValue(FontAttributesProperty, font.FontAttributes);
			}
			((TextEditorView)bindable).UpdateFont(font);
		}

		/// <summary>
		/// Rebuilds Font from the new size plus the current family and attributes; setting Font
		/// runs OnFontPropertyChanged, which writes back values equal to the current ones, so the
		/// back-and-forth stops there.
		/// </summary>
		static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue) {
			var values = bindable.GetValues(FontFamilyProperty, FontAttributesProperty);
			var newFontXFSize = (double)newValue;
			var newFontXFAttributes = (FontAttributes)values[1];
			var newFontXFFamily = (string)values[0];

			// With family "Arial", size 14 and Bold this builds Font.OfSize("Arial",
			// 14).WithAttributes(Bold); a null family falls back to the system font at that size.
			if(newFontXFFamily != null)
				bindable.SetValue(FontProperty, Font.OfSize(newFontXFFamily, newFontXFSize).WithAttributes(newFontXFAttributes));
			else
				bindable.SetValue(FontProperty, Font.SystemFontOfSize(newFontXFSize, newFontXFAttributes));
		}

		/// <summary>
		/// Same rebuild as OnFontSizeChanged, taking the family from the new value and size and
		/// attributes from the current properties.
		/// </summary>
		static void OnFontFamilyChanged(BindableObject bindable, object oldValue, object newValue) {
			var values = bindable.GetValues(FontSizeProperty, FontAttributesProperty);
			var newFontXFSize = (double)values[0];
			var newFontXFAttributes = (FontAttributes)values[1];
			var newFontXFFamily = (string)newValue;

			if(newFontXFFamily != null)
				bindable.SetValue(FontProperty, Font.OfSize(newFontXFFamily, newFontXFSize).WithAttributes(newFontXFAttributes));
			else
				bindable.SetValue(FontProperty, Font.SystemFontOfSize(newFontXFSize, newFontXFAttributes));
		}

		/// <summary>
		/// Same rebuild again, with the attributes taken from the new value.
		/// </summary>
		static void OnFontAttributesChanged(BindableObject bindable, object oldValue, object newValue) {
			var values = bindable.GetValues(FontFamilyProperty, FontSizeProperty);
			var newFontXFSize = (double)values[1];
			var newFontXFAttributes = (FontAttributes)newValue;
			var newFontXFFamily = (string)values[0];

			if(newFontXFFamily != null)
				bindable.SetValue(FontProperty, Font.OfSize(newFontXFFamily, newFontXFSize).WithAttributes(newFontXFAttributes));
			else
				bindable.SetValue(FontProperty, Font.SystemFontOfSize(newFontXFSize, newFontXFAttributes));
		}

		static void OnThemeChanged(TextEditorView bindable, Themes oldValue, Themes newValue) {
			bindable.UpdateTheme(newValue);
		}
	}
}
