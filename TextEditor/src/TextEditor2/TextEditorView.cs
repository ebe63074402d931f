/*
 * Hosts a web-page editor inside a Xamarin.Forms view and drives it by injecting JavaScript calls
 * on the page's `cmDelegate` object. Bindable properties for text, font, theme and language pass
 * their changes to the page through the Update methods. Those methods do nothing until the first
 * content-loaded event sets IsInitialized, and that event then replays the current values. Text
 * edited in the page comes back through the model's TextChanged event, and a flag stops that text
 * from being sent back to the page. Each instance builds a child IoC container, so the editor,
 * model and spell checker singletons belong to that one view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using TextEditor;
using Xamarin.Forms;
using System.Windows.Input;
using GUI.Interfaces;
using GUI.Controls;
using GUI.Printing;
using GUI.Enumerations;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
 using System.Collections;
using TinyIoC;
using WeCantSpell.Hunspell;

namespace TextEditor2
{
	public class TextEditorView: ContentView, IEditMenuController, IMenuController, IEditMenuDelegate, IPrintController, IPrintDelegate, ITextDocument
	{
		/// <summary>
		/// OneWayToSource: the constructor assigns the view itself to Document, so a bound source
		/// receives this view as its ITextDocument. Values set by the source are never read back.
		/// </summary>
		public static readonly BindableProperty DocumentProperty = BindableProperty.Create("Document", typeof(ITextDocument), typeof(TextEditorView), null, BindingMode.OneWayToSource, null, null, null, null, null);
		/// <summary>
		/// A new language goes to the spell checker through ChangeSpellCheckerLanguageAsync. If the
		/// page is already loaded, the page is asked to invalidate after that.
		/// </summary>
		public static readonly BindableProperty LanguageProperty = BindableProperty.Create("Language", typeof(string), typeof(TextEditorView), null, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnLanguageChanged((TextEditorView)bindable, (string)oldValue, (string)newValue), null, null, null);
		/// <summary>
		/// Changes reach OnTextChanged, which sends them to the page unless they came from the
		/// model.
		/// </summary>
		public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(TextEditorView), null, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnTextChanged((TextEditorView)bindable, (string)oldValue, (string)newValue), null, null, null);
		/// <summary>
		/// Font is a composite of the three properties below. Setting it writes the parts, and each
		/// part's handler rebuilds Font from the current values. The cycle settles once a rebuilt
		/// value equals the stored one, because bindable properties fire their callbacks only when
		/// a value changes.
		/// </summary>
		public static readonly BindableProperty FontProperty = BindableProperty.Create("Font", typeof(Font), typeof(TextEditorView), default(Font), BindingMode.OneWay, null, OnFontPropertyChanged, null, null, null);
		public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(TextEditorView), null, BindingMode.TwoWay, null, OnFontFamilyChanged, null, null, null);
		/// <summary>
		/// The default value creator replaces the -1.0 default with the platform's Default named
		/// size for an Editor.
		/// </summary>
		public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(TextEditorView), -1.0, BindingMode.TwoWay, null, OnFontSizeChanged, null, null, FontSizeDefaultValueCreator);
		public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(TextEditorView), FontAttributes.None, BindingMode.OneWay, null, OnFontAttributesChanged, null, null, null);
		public static readonly BindableProperty ThemeProperty = BindableProperty.Create("Theme", typeof(Themes), typeof(TextEditorView), Themes.Theme_Default, BindingMode.TwoWay, null, (bindable, oldValue, newValue) => OnThemeChanged((TextEditorView)bindable, (Themes)oldValue, (Themes)newValue), null, null, null);
		public static readonly BindableProperty TextChangedCommandProperty = BindableProperty.Create("TextChangedCommand", typeof(ICommand), typeof(TextEditorView), null, BindingMode.OneWay, null, null, null, null, null);

		public ITextDocument Document
		{
			get { return (ITextDocument)GetValue(DocumentProperty); }
			private set { SetValue(DocumentProperty, value); }
		}

		public string Language
		{
			get { return (string)GetValue(LanguageProperty); }
			set { SetValue(LanguageProperty, value); }
		}

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		public Themes Theme
		{
			get { return (Themes)GetValue(ThemeProperty); }
			set { SetValue(ThemeProperty, value); }
		}

		public Font Font
		{
			get { return (Font)GetValue(FontProperty); }
			set { SetValue(FontProperty, value); }
		}

		public FontAttributes FontAttributes
		{
			get { return (FontAttributes)GetValue(FontAttributesProperty); }
			set { SetValue(FontAttributesProperty, value); }
		}

		public string FontFamily
		{
			get { return (string)GetValue(FontFamilyProperty); }
			set { SetValue(FontFamilyProperty, value); }
		}

		public double FontSize
		{
			get { return (double)GetValue(FontSizeProperty); }
			set { SetValue(FontSizeProperty, value); }
		}

		private ICommand _undoCommand;
		public ICommand UndoCommand { get { return _undoCommand; } }

		/// <summary>
		/// Each command handler ignores its parameter, so the public methods pass null and take the
		/// same path as the bound commands.
		/// </summary>
		public void Undo()
		{
			OnUndoInvoked(null);
		}

		private ICommand _redoCommand;
		public ICommand RedoCommand { get { return _redoCommand; } }

		public void Redo()
		{
			OnRedoInvoked(null);
		}

		private ICommand _cutCommand;
		public ICommand CutCommand
		{
			get { return _cutCommand; }
		}

		public void Cut()
		{
			OnCutInvoked(null);
		}

		private ICommand _copyCommand;
		public ICommand CopyCommand
		{
			get { return _copyCommand; }
		}

		public void Copy()
		{
			OnCopyInvoked(null);
		}

		private ICommand _pasteCommand;
		public ICommand PasteCommand
		{
			get { return _pasteCommand; }
		}

		public void Paste()
		{
			OnPasteInvoked(null);
		}

		private ICommand _findCommand;
		public ICommand FindCommand
		{
			get { return _findCommand; }
		}

		public void Find()
		{
			OnFindInvoked(null);
		}

		private ICommand _printCommand;
		public ICommand PrintCommand
		{
			get { return _printCommand; }
		}

		public void Print()
		{
			OnPrintInvoked(null);
		}

		/// <summary>
		/// Resolved from this view's child container, where EditorView is registered as a
		/// singleton. Every delegate call is injected into this view.
		/// </summary>
		private EditorView CodeMirror;
		private PrintContainer PrintContainer;
		
		/// <summary>
		/// Becomes true on the first content-loaded event and never goes back to false. The Update
		/// methods check it so they do not script a page that has not loaded yet.
		/// </summary>
		public bool IsInitialized { get; private set; } = false;
		private bool _initialized = false;

		private TinyIoCContainer _container;
		private TextEditorModel _model;

		public event EventHandler Completed;
		public event EventHandler TextChanged;

		public ICommand TextChangedCommand
		{
			get { return (ICommand)GetValue(TextChangedCommandProperty); }
			set { SetValue(TextChangedCommandProperty, value); }
		}

		/// <summary>
		/// True only while OnModelTextChanged copies the model's text into Text. During that time
		/// OnTextChanged skips UpdateText, so text that came from the page is not written back to
		/// it.
		/// </summary>
		private bool _ignoreTextChanges = false;
		/// <summary>
		/// When true, the view takes focus 1.5 s after the page loads, and again whenever IsEnabled
		/// becomes true.
		/// </summary>
		public bool IsDefaultResponder { get; set; } = false;

		private WordList WordList { get; set; }

		public TextEditorView()
		{
			IsInitialized = false;
			_ignoreTextChanges = false;

			// ConfigureContainer must run before the Resolve calls below, because it registers
			// EditorView and TextEditorModel.
			_container = TextEditor.Instance.Current.Container.GetChildContainer();
			ConfigureContainer(_container);

			// Setting these runs the font handlers, which set Font and call UpdateFont. That call
			// returns early because the page has not loaded, and OnContentLoadedAsync sends the
			// font later.
			FontAttributes = FontAttributes.None;
			FontSize = 12;
			FontFamily = "Arial";

			_model = _container.Resolve<TextEditorModel>();
			_model.TextChanged += OnModelTextChanged;
			_model.TextSelectionChanged += OnTextSelectionChangedAsync;

			_cutCommand = new Command(OnCutInvoked);
			_copyCommand = new Command(OnCopyInvoked);
			_pasteCommand = new Command(OnPasteInvoked);

			_redoCommand = new Command(OnRedoInvoked);
			_undoCommand = new Command(OnUndoInvoked);

			_findCommand = new Command(OnFindInvoked);
			_printCommand = new Command(OnPrintInvoked);

			// A star row holds the editor, and a 1-unit absolute row keeps the print container in
			// the visual tree with almost no visible height.
			Grid grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Star)
			});

			grid.RowDefinitions.Add(new RowDefinition
			{
				Height = new GridLength(1, GridUnitType.Absolute)
			});

			CodeMirror = _container.Resolve<EditorView>();
			CodeMirror.ContentType = WebViewContentType.EMBEDDED;
			CodeMirror.OnContentLoaded += OnContentLoadedAsync;

			grid.Children.Add(CodeMirror, 0, 0);
			
			PrintContainer = new PrintContainer();
			PrintContainer.BackgroundColor = Color.AliceBlue;
			grid.Children.Add(PrintContainer, 0, 1);

			this.Content = grid;
			this.Content.BackgroundColor = Color.Red;

			// The print service is handed the PrintContainer placed in the second grid row.
			DependencyService.Get<IPrintService>().InitPrintService(PrintContainer);

			// The page source is set through the main-thread queue. Loading it raises
			// OnContentLoaded, which completes initialization.
			Device.BeginInvokeOnMainThread(() =>
			{
				this.CodeMirror.Source = TextEditor.Instance.Current.EditorPage;
				CodeMirror.Unfocused += OnUnfocused;
			});

			Document = this;
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
		}

		/// <summary>
		/// The hosted editor is measured against the same constraints before the base measurement
		/// is returned.
		/// </summary>
		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			CodeMirror.Measure(widthConstraint, heightConstraint);
			return base.OnMeasure(widthConstraint, heightConstraint);
		}

		public async void SetFocusAsync()
		{
			// Cycling native focus first, then waiting 200 ms before the page's setFocus call,
			// works around the web view losing focus.
			CodeMirror.Unfocus();
			CodeMirror.Focus();

			//Not sure why, but webview loses focus, have to delay
			await Task.Delay(200);
			Device.BeginInvokeOnMainThread(() =>
			{
				CallDelegate("setFocus");
			});
		}

		private async void OnTextSelectionChangedAsync(object sender, Selections e)
		{
			await GetSelectionAsync();
		}

		#region IEditMenuController

		public IEditMenuDelegate GetEditDelegate()
		{
			return this;
		}

		#endregion //IEditMenuController

		#region IPrintController

		public IPrintDelegate GetPrintDelegate()
		{
			return this;
		}

		#endregion //IPrintController

		/// <summary>
		/// Registers the editor, model and spell checker as singletons, then a JSON serializer
		/// using UnderscoreContractResolver and the callback repository. The repository's callback
		/// types are registered before Autodiscover runs.
		/// </summary>
		private void ConfigureContainer(TinyIoCContainer container)
		{
			container.Register<EditorView>().AsSingleton();
			container.Register<TextEditorModel>().AsSingleton();
			container.Register<SpellChecker>().AsSingleton();

			var serializer = new JsonSerializer()
			{
				ContractResolver = new UnderscoreContractResolver()
			};

			container.Register(serializer);

			var repo = new WebCallbackRepository(container);
			container.Register<WebCallbackRepository>(repo);
			RegisterWebCallbacks(container, repo.HasWebCallbackTypes);

			container.Resolve<WebCallbackRepository>().Autodiscover();
		}

		private void RegisterWebCallbacks(TinyIoCContainer container, IEnumerable<Type> types)
		{
			foreach (var t in types)
			{
				// Types the container can already resolve are left alone, so an existing
				// registration is not replaced by a new singleton.
				if (container.CanResolve(t) == false)
				{
					container.Register(t).AsSingleton();
				}
			}
		}

		#region ITextDocument

		public async Task<string> GetRangeAsync(int startline, int startColumn, int endline, int endColumn)
		{
			return await CallDelegateAsync("getRange", new object[] { startline, startColumn, endline, endColumn });
		}

		public async Task<string> GetRangeAsync(Selection selection)
		{
			return await CallDelegateAsync("getRange", new object[] { selection.Start.Line, selection.Start.Column, selection.End.Line, selection.End.Column });
		}

		public void ReplaceRange(string replacement, int startline, int startColumn, int endline, int endColumn)
		{
			CallDelegate("replaceRange", new object[] { replacement, startline, startColumn, endline, endColumn });
		}

		/// <summary>
		/// Asks for columns 0 through int.MaxValue of line n, so the page's getRange returns the
		/// whole line whatever its length.
		/// </summary>
		public async Task<string> GetLineAsync(int n)
		{
			return await CallDelegateAsync("getRange", new object[] { n, 0, n, int.MaxValue });
		}

		public async Task<string> FirstLineAsync()
		{
			return await CallDelegateAsync("getFirstLine");
		}

		public async Task<string> LastLineAsync()
		{
			return await CallDelegateAsync("getLastLine");
		}

		/// <summary>
		/// Returns -1 when the page's result does not parse as an int, for example when the result
		/// is null.
		/// </summary>
		public async Task<int> LineCountAsync()
		{
			var result = await CallDelegateAsync("getLineCount");
			int count;
			if (int.TryParse(result, out count))
				return count;
			return -1;
		}

		#endregion

		#region IEditMenuDelegate

		private async void OnContentLoadedAsync(object sender, EventArgs e)
		{
			// SetupCallbacks runs on the first load only. Later content-loaded events just replay
			// text, font and theme below.
			if (IsInitialized == false)
			{
				CodeMirror.SetupCallbacks();
			}
			IsInitialized = true;

			UpdateText(this.Text);
			UpdateFont(this.Font);
			UpdateTheme(this.Theme);

			// Spell checking is started from the page's own startSpellCheck on its `cm` object,
			// after the current values have been queued.
			Device.BeginInvokeOnMainThread(async () =>
			{
				await CodeMirror.InjectJavascriptAsync("startSpellCheck(cm);");
			});


			if (IsDefaultResponder)
			{
				Device.StartTimer(TimeSpan.FromMilliseconds(1500), () =>
				{
					Device.BeginInvokeOnMainThread(()=>
					{
						Focus();
					});

					// Returning false stops the timer, so the default-responder focus happens once
					// per load.
					return false;
				});
			}
		}

		private void OnPrintInvoked(object p)
		{
			CallDelegate("print");
		}

		private void OnCutInvoked(object obj)
		{
			CallDelegate("cut");
		}


		public void OnCopyInvoked(object obj)
		{
			CallDelegate("copy");
		}

		public void OnPasteInvoked(object obj)
		{
			CallDelegate("paste");
		}

		public void OnUndoInvoked(object obj)
		{
			CallDelegate("undo");
		}

		public void OnRedoInvoked(object obj)
		{
			CallDelegate("redo");
		}

		private void OnFindInvoked(object p)
		{
			CallDelegate("find");
		}

		public void Delete()
		{
			CallDelegate("delete");
		}

		public void SelectAll()
		{
			CallDelegate("selectAll");
		}

		/// <summary>
		/// Has no body, so Replace sends nothing to the page.
		/// </summary>
		public void Replace()
		{
		}

		public async Task<string> GetSelectionAsync()
		{
			return await CallDelegateAsync("getSelection");
		}

		public void ReplaceSelection(string replacement)
		{
			// The replacement is serialized as a JSON string literal, so quotes and line breaks
			// are escaped. For example, a"b becomes "a\"b" in the injected call.
			CallDelegate("replaceSelection", replacement);
		}

		public void InsertText(string text)
		{
			 // Inserting text replaces the current selection. With an empty selection, this
			 // inserts at the cursor, as far as the page's replaceSelection does.
			 CallDelegate("replaceSelection", text);
		}

		#endregion

		/// <summary>
		/// Builds the same call as CallDelegate, but returns a task that completes with whatever
		/// the injected script returns. The injection is queued on the main thread, so the task
		/// completes after that queued work runs.
		/// </summary>
		private Task<string> CallDelegateAsync(string function, params object[] args)
		{
			var tcs = new TaskCompletionSource<string>();

			Device.BeginInvokeOnMainThread(async () =>
			{
				// The arguments become a JSON array, and then its outer brackets are cut off to
				// leave a JavaScript argument list. For example, getRange with 1,0,1,5 gives
				// "[1,0,1,5]", then "1,0,1,5", then "cmDelegate.getRange(1,0,1,5);". No arguments
				// give "[]", then "", which is an empty call.
				string methodParams = JsonConvert.SerializeObject(args);

				//Remove [] characters
				methodParams = methodParams.Remove(0, 1);
				methodParams = methodParams.Remove(methodParams.Length - 1);

				string call = String.Format(@"cmDelegate.{0}({1});", function, methodParams);
				var result = await CodeMirror.InjectJavascriptAsync(call);
				tcs.SetResult(result);
			});

			return tcs.Task;
		}

		/// <summary>
		/// This is the same call shape as CallDelegateAsync, but fire-and-forget. It is not gated
		/// on IsInitialized, so only the Update methods skip calls made before the page has
		/// loaded.
		/// </summary>
		private void CallDelegate(string function, params object[] args)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				string methodParams = JsonConvert.SerializeObject(args);

				//Remove [] characters
				methodParams = methodParams.Remove(0, 1);
				methodParams = methodParams.Remove(methodParams.Length - 1);

				string call = String.Format(@"cmDelegate.{0}({1});", function, methodParams);
				await CodeMirror.InjectJavascriptAsync(call);
			});

		}

		private void UpdateText(string text)
		{
			if (!IsInitialized)
				return;

			// Null or empty text is sent as "". Otherwise JSON serialization would pass the
			// literal null to setText.
			if (String.IsNullOrEmpty(text))
				text = "";

			CallDelegate("setText", text);
		}

		private void UpdateFont(Font font)
		{
			if (!IsInitialized)
				return;

			// The Font value is passed through the same JSON serialization as every other
			// argument.
			CallDelegate("setFont", font);
		}

		private void UpdateTheme(Themes theme)
		{
			if (!IsInitialized)
				return;

			// The Themes value is mapped through ThemesUtils.GetCodeMirrorString to the name the
			// page expects.
			CallDelegate("setTheme", ThemesUtils.GetCodeMirrorString(theme));
		}

		private async void ChangeSpellCheckerLanguageAsync(string newLanguage)
		{
			// The language is changed even before the page loads, but the page is only invalidated
			// once it has loaded.
			_container.Resolve<SpellChecker>().ChangeLanguage(newLanguage);

			if (IsInitialized)
			{
				//Changing language continues on for sometime on thread
				//let it complete before we update codemirror
				await Task.Delay(500);
				// invalidate is sent with a single empty-string argument.
				CallDelegate("invalidate", "");
			}
		}

		private void OnUnfocused(object sender, FocusEventArgs e)
		{
			// Raises Completed whenever the hosted editor loses focus.
			Completed?.Invoke(this, EventArgs.Empty);
		}

		private void ShowAlert(string message)
		{
			Application.Current.MainPage.DisplayAlert("Message", message, "Ok");
		}

		#region Helpers
		private static object FontSizeDefaultValueCreator(BindableObject bindable)
		{
			return Device.GetNamedSize(NamedSize.Default, typeof(Editor));
		}
		#endregion

		#region Property changed
		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// A change to IsEnabled is sent to the page as setEnabled(true/false). This call is
			// not gated on IsInitialized.
			if (propertyName == IsEnabledProperty.PropertyName)
			{
				CallDelegate ("setEnabled", IsEnabled);

				if (IsEnabled && IsDefaultResponder)
				{
					SetFocusAsync();
				}
			}
			base.OnPropertyChanged(propertyName);
		}

		private void OnModelTextChanged(object sender, TextChangedObject e)
		{
			// The sender is cast to TextEditorModel, so this handler assumes it is subscribed only
			// to such a model.
			TextEditorModel model = (TextEditorModel)sender;
			_ignoreTextChanges = true;
			this.Text = model.Text;
			_ignoreTextChanges = false;
		}

		/// <summary>
		/// TextChanged and TextChangedCommand fire for every change, whether it came from a binding
		/// or from the model. The command receives the new text as its parameter.
		/// </summary>
		static void OnTextChanged(TextEditorView bindable, string oldValue, string newValue)
		{
			if (bindable._ignoreTextChanges == false)
			{
				bindable.UpdateText(newValue);
			}

			bindable.TextChanged?.Invoke(bindable, EventArgs.Empty);
			bindable.TextChangedCommand?.Execute(newValue);
		}

		static void OnLanguageChanged(TextEditorView bindable, string oldValue, string newValue)
		{
			bindable.ChangeSpellCheckerLanguageAsync(newValue);
		}

		static void OnFontPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			Font newFont = (Font)newValue;
			if (newFont == Font.Default)
			{
				// If they reset the font to Default, we need to reset the individual properties as well.
				// Otherwise, the individual properties will still be at custom values
				bindable.ClearValue(FontFamilyProperty);
				bindable.ClearValue(FontSizeProperty);
				bindable.ClearValue(FontAttributesProperty);
			}
			else
			{
				bindable.SetValue(FontFamilyProperty, newFont.FontFamily);
				if (newFont.UseNamedSize)
				{
					// A named size is resolved for this view's runtime type before it is stored in
					// FontSize.
					bindable.SetValue(FontSizeProperty, Device.GetNamedSize(newFont.NamedSize, bindable.GetType(), true));
				}
				else
				{
					bindable.SetValue(FontSizeProperty, newFont.FontSize);
				}

				bindable.SetValue(FontAttributesProperty, newFont.FontAttributes);
			}

			((TextEditorView)bindable).UpdateFont(newFont);
		}

		static void OnFontSizeChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// Rebuilds Font from the new size plus the stored family and attributes. For example,
			// "Arial" at 14 with Bold gives Font.OfSize("Arial", 14).WithAttributes(Bold).
			object[] current = bindable.GetValues(FontFamilyProperty, FontAttributesProperty);
			double newFontSize = (double)newValue;
			var fontAttributes = (FontAttributes)current[1];
			string fontFamily = (string)current[0];

			// A null family falls back to the system font at the given size and attributes. The
			// same rule applies in the two handlers below.
			if (fontFamily != null)
			{
				bindable.SetValue(FontProperty, Font.OfSize(fontFamily, newFontSize).WithAttributes(fontAttributes));
			}
			else
			{
				bindable.SetValue(FontProperty, Font.SystemFontOfSize(newFontSize, fontAttributes));
			}
		}

		static void OnFontFamilyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// Rebuilds Font from the new family plus the stored size and attributes. Setting Font
			// then reaches OnFontPropertyChanged and UpdateFont.
			object[] current = bindable.GetValues(FontSizeProperty, FontAttributesProperty);
			double fontSize = (double)current[0];
			var fontAttributes = (FontAttributes)current[1];
			string newFontFamily = (string)newValue;

			if (newFontFamily != null)
			{
				bindable.SetValue(FontProperty, Font.OfSize(newFontFamily, fontSize).WithAttributes(fontAttributes));
			}
			else
			{
				bindable.SetValue(FontProperty, Font.SystemFontOfSize(fontSize, fontAttributes));
			}
		}

		static void OnFontAttributesChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// Rebuilds Font from the new attributes plus the stored family and size. Setting
			// FontAttributes alone is therefore enough to restyle the page once it has loaded.
			object[] current = bindable.GetValues(FontFamilyProperty, FontSizeProperty);
			double fontSize = (double)current[1];
			var newFontAttributes = (FontAttributes)newValue;
			string fontFamily = (string)current[0];

			if (fontFamily != null)
			{
				bindable.SetValue(FontProperty, Font.OfSize(fontFamily, fontSize).WithAttributes(newFontAttributes));
			}
			else
			{
				bindable.SetValue(FontProperty, Font.SystemFontOfSize(fontSize, newFontAttributes));
			}
		}

		static void OnThemeChanged(TextEditorView bindable, Themes oldValue, Themes newValue)
		{
			// Theme changes before the page loads are dropped here, and OnContentLoadedAsync sends
			// the current theme afterwards.
			bindable.UpdateTheme(newValue);
		}
		#endregion
	}
}
