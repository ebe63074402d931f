// Stand-in for macOS: the user in front of the screen. The host reads one command a line (design.md §4: menu, focus,
// type, click, pick, show, service, openfile, appearance, say, wait, quit) and writes the host log on stdout.
// Tests call Host.Execute(line) and get the lines printed meanwhile.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using ObjCRuntime;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.MacOS;

namespace Stubs.MacOS
{
	/// <summary>A native view that takes typed text (the web view).</summary>
	public interface ITextInputTarget { Task TypeAsync(string text); }

	/// <summary>A native view that says what it shows, in one line, for the `show` command.</summary>
	public interface IShowable { string Describe(); }

	/// <summary>The microphone: the `say` command hands the phrase to the speech stand-in.</summary>
	public static class Microphone
	{
		public static event Action<string> Spoken;

		public static void Say(string text)
		{
			Host.Log("[microphone] " + Host.Quote(text));
			if (Spoken == null)
				Host.Log("[microphone] nobody listens");
			else
				Spoken(text);
		}
	}

	public static class Host
	{
		static readonly object inputGate = new object();
		static readonly Queue<string> input = new Queue<string>();
		static readonly List<List<string>> captures = new List<List<string>>();
		static bool inputEof, hasReader, writerInstalled;

		/// <summary>Set by NSApplication.Terminate: the loop lets pending work end, then the program exits (a test may reset it).</summary>
		public static bool Terminating { get; set; }

		public static void Log(string line) => Console.WriteLine(line);

		public static string Quote(string s) => s == null ? "null" : "\"" + s.Replace("\r", "").Replace("\n", "\\n") + "\"";

		public static void ReportException(Exception e)
		{
			while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
				e = e.InnerException;
			Log($"[exception] {e.GetType().FullName}: {e.Message}");
			Console.Error.WriteLine(e);
		}

		// ---- input ----

		/// <summary>Queues an input line (a command, or the answer to the next open/save panel).</summary>
		public static void QueueInput(string line) { lock (inputGate) input.Enqueue(line); }

		internal static void StartInputReader(TextReader reader)
		{
			hasReader = true;
			new Thread(() =>
			{
				string line;
				while ((line = reader.ReadLine()) != null)
					QueueInput(line);
				lock (inputGate) inputEof = true;
			}) { IsBackground = true, Name = "stdin" }.Start();
		}

		static bool TryTakeInput(out string line)
		{
			lock (inputGate)
			{
				line = held ?? (input.Count > 0 ? input.Dequeue() : null);
				held = null;
			}
			return line != null;
		}

		static bool InputEnded { get { lock (inputGate) return input.Count == 0 && (inputEof || !hasReader); } }

		static readonly string[] Verbs = { "menu", "focus", "type", "click", "pick", "show", "service", "openfile", "appearance", "say", "wait", "quit" };
		static string held;

		static bool IsCommand(string line)
		{
			var t = line.Trim();
			int sp = t.IndexOf(' ');
			return t.StartsWith("#") || Verbs.Contains(sp < 0 ? t : t.Substring(0, sp));
		}

		/// <summary>The next input line for a modal panel (the loop runs meanwhile); null at the end of input.</summary>
		public static string ReadPanelInput()
		{
			string line = null;
			MainLoop.RunUntil(() => TryTakeInput(out line) || InputEnded, Timeout.InfiniteTimeSpan);
			return line;
		}

		/// <summary>The program's main loop: one command at a time from the input, until quit or end of input. A line
		/// that is no command (a path, an empty line) waits up to 3 s (1 s if empty) for a panel that an earlier
		/// command opens later.</summary>
		internal static void RunCommandLoop()
		{
			MainLoop.WaitIdle();
			while (true)
			{
				string line = null;
				MainLoop.PumpUntil(() => Terminating || (MainLoop.QueueEmpty && (TryTakeInput(out line) || InputEnded)), null);
				if (Terminating)
					break;
				if (line == null)
					NSApplication.SharedApplication.Terminate(null);
				else if (!IsCommand(line))
				{
					lock (inputGate) held = line;
					MainLoop.PumpUntil(() => Terminating || held == null, TimeSpan.FromSeconds(line.Trim().Length == 0 ? 1 : 3));
					lock (inputGate)
					{
						if (held != null && line.Trim().Length > 0)
							Log("[host] unknown command: " + line.Trim());
						held = null;
					}
				}
				else
				{
					var task = ExecuteAsync(line);
					MainLoop.PumpUntil(() => task.IsCompleted || Terminating, null);
					MainLoop.Touch();
					MainLoop.WaitIdle();
				}
			}
			MainLoop.WaitIdle(TimeSpan.FromMilliseconds(300), TimeSpan.FromSeconds(5));
		}

		// ---- output ----

		internal static void InstallWriter()
		{
			lock (captures)
				if (!writerInstalled)
				{
					writerInstalled = true;
					Console.SetOut(new HostWriter(Console.Out));
				}
		}

		sealed class HostWriter : TextWriter
		{
			readonly TextWriter inner;
			readonly StringBuilder line = new StringBuilder();
			public HostWriter(TextWriter inner) { this.inner = inner; }
			public override Encoding Encoding => inner.Encoding;

			public override void Write(char value)
			{
				lock (line)
				{
					if (value == '\n')
					{
						var s = line.ToString();
						line.Clear();
						inner.WriteLine(s);
						inner.Flush();
						lock (captures) foreach (var c in captures) c.Add(s);
					}
					else if (value != '\r')
						line.Append(value);
				}
			}

			public override void Write(string value) { lock (line) foreach (var c in value ?? "") Write(c); }
		}

		// ---- commands ----

		/// <summary>Runs one command line as if typed, lets the loop settle, and returns the lines printed meanwhile.</summary>
		public static IList<string> Execute(string commandLine, TimeSpan? timeout = null)
		{
			MainLoop.EnsureStarted();
			InstallWriter();
			var lines = new List<string>();
			lock (captures) captures.Add(lines);
			try
			{
				MainLoop.Run(() => ExecuteAsync(commandLine), timeout);
				MainLoop.Touch();
				MainLoop.WaitIdle();
			}
			finally { lock (captures) captures.Remove(lines); }
			lock (captures) return lines.ToList();
		}

		public static async Task ExecuteAsync(string commandLine)
		{
			var line = (commandLine ?? "").TrimEnd('\r', '\n').TrimStart();
			if (line.Trim().Length == 0 || line.StartsWith("#"))
				return;
			int sp = line.IndexOf(' ');
			var verb = sp < 0 ? line : line.Substring(0, sp);
			var raw = sp < 0 ? "" : line.Substring(sp + 1);
			var arg = raw.Trim();
			try
			{
				Platform.Sync();
				switch (verb)
				{
					case "menu": Menu(arg); break;
					case "focus": Focus(arg); break;
					case "type": await TypeAsync(raw.Replace("\\n", "\n").Replace("\\t", "\t")); break;
					case "click": Click(arg); break;
					case "pick": Pick(arg); break;
					case "show": foreach (var l in Show()) Log(l); break;
					case "service": Service(raw); break;
					case "openfile": OpenFile(arg); break;
					case "appearance": Appearance(arg); break;
					case "say": Microphone.Say(arg); break;
					case "wait": await Task.Delay(TimeSpan.FromSeconds(double.Parse(arg, CultureInfo.InvariantCulture))); break;
					case "quit": NSApplication.SharedApplication.Terminate(null); break;
					default: Log("[host] unknown command: " + verb); break;
				}
			}
			catch (Exception e) { ReportException(e); }
			Platform.Sync();
		}

		static NSWindow Window => NSApplication.SharedApplication.KeyWindow ?? NSApplication.SharedApplication.MainWindow;

		static void Menu(string id)
		{
			var item = FindMenuItem(NSApplication.SharedApplication.MainMenu, id, out bool reachable);
			if (item == null) { Log($"[menu] {id} not found"); return; }
			var target = item.HasActivated || item.Action == null ? null : ActionTarget(item.Action.Name, item.Target);
			// With the menu's autoenablesItems on, which is AppKit's default, a real menu ignores
			// the item's Enabled flag and asks the found target's validateMenuItem: or
			// validateUserInterfaceItem:. Here the item must be Enabled and have a target or an
			// Activated handler, and no validation method is ever called.
			if (!reachable || !item.Enabled || item.IsSeparatorItem || (target == null && !item.HasActivated)) { Log($"[menu] {id} is disabled"); return; }
			Log($"[menu] {id}");
			if (!item.RaiseActivated())
				Messaging.TrySend(target, item.Action.Name, out _, item);
		}

		static NSMenuItem FindMenuItem(NSMenu menu, string id, out bool reachable)
		{
			reachable = true;
			foreach (var i in menu?.Items ?? new NSMenuItem[0])
			{
				if (i.Identifier == id)
					return i;
				var found = FindMenuItem(i.Submenu, id, out reachable);
				if (found != null) { reachable &= i.Enabled; return found; }
			}
			return null;
		}

		/// <summary>Who answers an action: the explicit target, else the key window's responder chain, the
		/// application, its delegate and the document controller, as AppKit sends it.</summary>
		static object ActionTarget(string selector, NSObject explicitTarget)
		{
			var app = NSApplication.SharedApplication;
			var chain = new List<object> { explicitTarget };
			// For an action with no target, AppKit goes up the key window's responder chain and
			// then tries the window's delegate. If the main window is a different window, it tries
			// that window's chain and delegate too, before the application. This chain skips both
			// window delegates and the main window's chain.
			for (var r = explicitTarget == null ? Window?.FirstResponder : null; r != null; r = r.NextResponder)
				chain.Add(r);
			if (explicitTarget == null)
				chain.AddRange(new object[] { app, app.Delegate, NSDocumentController.SharedDocumentController });
			return chain.FirstOrDefault(o => o != null && Messaging.FindMethod(o.GetType(), selector) != null);
		}

		static void Service(string text)
		{
			var pboard = NSPasteboard.CreateWithUniqueName();
			pboard.SetStringForType(text, NSPasteboard.NSPasteboardTypeString);
			Log("[service] " + Quote(text));
			// A real Services request is sent to the selector named by the service's NSMessage
			// entry in the app's Info.plist, with the NSUserData string from that entry. Here the
			// selector is fixed, userData is always the empty string, and the pasteboard holds
			// only the plain-text type.
			if (!Messaging.TrySend(NSApplication.SharedApplication.ServicesProvider, "HandlePlainTextServiceRequest:userData:error:", out _, pboard, "", null))
				Log("[service] no services provider");
		}

		static void OpenFile(string path)
		{
			var app = NSApplication.SharedApplication;
			var full = Path.GetFullPath(path);
			bool ok = Messaging.TrySend(app.Delegate, "application:openFile:", out var r, app, full) && r is bool b && b;
			Log($"[openfile] {full}: {(ok ? "opened" : "not opened")}");
		}

		static void Appearance(string mode)
		{
			bool dark = mode.Equals("dark", StringComparison.OrdinalIgnoreCase);
			if (!dark && !mode.Equals("light", StringComparison.OrdinalIgnoreCase)) { Log("[appearance] dark or light?"); return; }
			if (dark)
				NSUserDefaults.StandardUserDefaults.SetString("Dark", "AppleInterfaceStyle");
			else
				NSUserDefaults.StandardUserDefaults.RemoveObject("AppleInterfaceStyle");
			Log("[appearance] " + (dark ? "dark" : "light"));
			Application.Current?.TriggerThemeChanged(new AppThemeChangedEventArgs(dark ? OSAppTheme.Dark : OSAppTheme.Light));
			NSDistributedNotificationCenter.GetDefaultCenter().PostNotificationName("AppleInterfaceThemeChangedNotification");
		}

		// ---- the element trees: the top popup first, then the window's page ----

		static IEnumerable<Element> Roots()
		{
			var popups = PopupNavigation.Instance.PopupStack;
			if (popups.Count > 0)
				yield return popups[popups.Count - 1];
			if (Application.Current?.MainPage != null)
				yield return Application.Current.MainPage;
		}

		static IEnumerable<Element> Visible(Element root)
		{
			if (root is VisualElement v && !v.IsVisible)
				yield break;
			yield return root;
			foreach (var c in Platform.Children(root))
				foreach (var e in Visible(c))
					yield return e;
		}

		/// <summary>The x:Name (or StyleId) of an element, if it has one.</summary>
		static string NameOf(Element e)
		{
			if (!string.IsNullOrEmpty(e.StyleId))
				return e.StyleId;
			for (Element p = e; p != null; p = p.Parent)
				if (NameScope.GetNameScope(p) is NameScope ns && ns.GetType().GetField("_values", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(ns) is IDictionary values && values.Contains(e))
					return (string)values[e];
			return null;
		}

		/// <summary>An element by x:Name; "A/B" is a B inside A.</summary>
		static Element Find(string spec)
		{
			foreach (var root in Roots())
			{
				Element cur = root;
				foreach (var part in spec.Split('/'))
				{
					cur = Visible(cur).Concat(ToolbarItems(cur)).FirstOrDefault(e => NameOf(e) == part);
					if (cur == null)
						break;
				}
				if (cur != null)
					return cur;
			}
			return null;
		}

		static IEnumerable<Element> ToolbarItems(Element root) => Visible(root).OfType<Page>().SelectMany(p => p.ToolbarItems);

		static bool Enabled(Element e)
		{
			if (e is MenuItem mi)
				return mi.IsEnabled;
			for (var v = e as VisualElement; v != null; v = v.Parent as VisualElement)
				if (!v.IsEnabled)
					return false;
			return true;
		}

		static string Named(Element e) => NameOf(e) is string n ? " #" + n : "";
		static string State(Element e) => Enabled(e) ? " (enabled)" : " (disabled)";

		static IEnumerable<T> NativeOf<T>(NSView view, bool top = true) where T : class
		{
			if (view == null || (!top && view is IVisualElementRenderer))
				yield break;
			if (view is T t)
				yield return t;
			foreach (var s in view.Subviews)
				foreach (var x in NativeOf<T>(s, false))
					yield return x;
		}

		static NSView ViewOf(Element e) => e is VisualElement v ? Platform.GetRenderer(v)?.NativeView : null;

		// ---- focus / type ----

		static void Focus(string name)
		{
			var el = Find(name) as VisualElement;
			if (el == null) { Log($"[focus] {name} not found"); return; }
			var target = Visible(el).OfType<VisualElement>().FirstOrDefault(e => e is InputView || NativeOf<ITextInputTarget>(ViewOf(e)).Any()) ?? el;
			var view = ViewOf(target);
			(view?.Window ?? Window)?.MakeFirstResponder(view);
			target.Focus();
			Log($"[focus] {target.GetType().Name}{Named(target)}");
		}

		static async Task TypeAsync(string text)
		{
			var view = Window?.FirstResponder as NSView;
			var input = NativeOf<ITextInputTarget>(view).FirstOrDefault();
			var owner = Platform.FindElement(view);
			if (input != null && owner != null && !Enabled(owner)) { Log($"[type] {owner.GetType().Name}{Named(owner)} is disabled"); return; }
			if (input != null) { Log("[type] " + Quote(text)); await input.TypeAsync(text); return; }
			var el = Platform.FindElement(view) as InputView;
			if (el == null)
				Log("[type] no text input has the focus");
			else if (!Enabled(el) || el.IsReadOnly)
				Log($"[type] {el.GetType().Name}{Named(el)} is {(el.IsReadOnly ? "read-only" : "disabled")}");
			else
			{
				// A real text view puts typed characters at the insertion point and replaces any
				// selection, one key event at a time. Here the whole string is appended to the end
				// of the current Text in one property change, whatever the caret or selection is.
				Log("[type] " + Quote(text));
				((IElementController)el).SetValueFromRenderer(InputView.TextProperty, (el.Text ?? "") + text);
			}
		}

		// ---- click / pick ----

		static void Click(string spec)
		{
			var byName = Find(spec);
			foreach (var found in (byName == null ? new Element[0] : new[] { byName }).Concat(Roots().SelectMany(r => ByText(r, spec))))
			{
				if (found is ListView list) { ClickListItem(list, spec); return; }
				if (found is MenuItem item) { if (Done($"toolbar {Quote(item.Text)}{Named(item)}", item)) ((IMenuItemController)item).Activate(); return; }
				for (var e = found as VisualElement; e != null && !(e is Page); e = e.Parent as VisualElement)
				{
					var tap = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
					var inner = InnerButton(e);
					if (e is Button b) { if (Done($"button {Quote(ButtonText(b))}{Named(b)}", b)) b.SendClicked(); }
					else if (e is ImageButton ib) { if (Done($"button{Named(ib)}", ib)) ib.SendClicked(); }
					else if (inner != null) { if (Done($"button {Quote(Texts(e))}{Named(e)}", inner)) inner.SendClicked(); }
					else if (tap != null) { if (Done($"{(e is Label l ? "label " + Quote(l.Text) : e.GetType().Name)}{Named(e)}", e)) tap.SendTapped((View)e); }
					else
						continue;
					return;
				}
			}
			Log($"[click] {spec} not found");
		}

		/// <summary>The hidden button of a content button (a layout holding an unnamed text-less Button over a ContentView).</summary>
		static Button InnerButton(Element e) => e is Layout<View> l && l.Children.Any(c => c is ContentView)
			? l.Children.OfType<Button>().FirstOrDefault(b => string.IsNullOrEmpty(b.Text) && NameOf(b) == null) : null;

		/// <summary>A button's text, or the icon key (e.g. "fa-refresh") of one that shows only an icon's glyph.</summary>
		static string ButtonText(Button b) => b.GetType().GetProperty("Icon")?.GetValue(b) as string ?? b.Text ?? "";

		static bool Done(string what, Element e)
		{
			bool ok = Enabled(e);
			Log($"[click] {what}{(ok ? "" : " is disabled")}");
			return ok;
		}

		/// <summary>Elements showing this text: buttons (or their icon key), labels (then their clickable container), toolbar items, list items.</summary>
		static IEnumerable<Element> ByText(Element root, string text)
			=> Visible(root).Concat(ToolbarItems(root)).Where(e => e is Button b && (b.Text == text || ButtonText(b) == text) || e is Label l && l.Text == text
				|| e is MenuItem m && m.Text == text || e is ListView lv && Items(lv.ItemsSource).Any(i => ItemText(i) == text));

		static void ClickListItem(ListView list, string text)
		{
			int index = Items(list.ItemsSource).ToList().FindIndex(i => ItemText(i) == text);
			if (Done($"item {Quote(text)}{Named(list)}", list))
				((IListViewController)list).NotifyRowTapped(index, null);
		}

		static void Pick(string arg)
		{
			int sp = arg.IndexOf(' ');
			var name = sp < 0 ? arg : arg.Substring(0, sp);
			var wanted = sp < 0 ? "" : arg.Substring(sp + 1).Trim();
			if (!(Find(name) is Picker picker)) { Log($"[pick] no picker {name}"); return; }
			var items = picker.Items.ToList();
			int index = items.FindIndex(i => i == wanted);
			if (index < 0)
				index = items.FindIndex(i => string.Equals(i, wanted, StringComparison.OrdinalIgnoreCase));
			if (index < 0)
				index = Items(picker.ItemsSource).ToList().FindIndex(o => o != null && o.GetType().GetProperties()
					.Where(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0)
					.Any(p => string.Equals(p.GetValue(o) as string, wanted, StringComparison.OrdinalIgnoreCase)));
			if (index < 0 || index >= items.Count)
				Log($"[pick] {name} has no {Quote(wanted)}");
			else if (!Enabled(picker))
				Log($"[pick] {name} is disabled");
			else
			{
				Log($"[pick] {name}: {Quote(items[index])}");
				((IElementController)picker).SetValueFromRenderer(Picker.SelectedIndexProperty, index);
			}
		}

		static IEnumerable<object> Items(IEnumerable source) => source?.Cast<object>() ?? Enumerable.Empty<object>();

		static string ItemText(object item)
		{
			if (item == null || item is string)
				return (string)item;
			foreach (var p in new[] { "Title", "Text", "Name", "Display" })
				if (item.GetType().GetProperty(p)?.GetValue(item) is string s)
					return s;
			return item.ToString();
		}

		static string Texts(Element e) => string.Join(" ", Visible(e).OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t)));

		// ---- show ----

		/// <summary>What the window and the top popup show, one element a line, indented under its page.</summary>
		public static IList<string> Show()
		{
			var lines = new List<string> { "window " + Quote(Window?.Title ?? "") };
			if (Application.Current?.MainPage != null)
				ShowTree(Application.Current.MainPage, 1, lines);
			var popups = PopupNavigation.Instance.PopupStack;
			if (popups.Count > 0)
				lines.Add("popup");
			if (popups.Count > 0)
				ShowTree(popups[popups.Count - 1], 1, lines);
			return lines;
		}

		static void ShowTree(Element e, int depth, List<string> lines)
		{
			if (e is VisualElement v && !v.IsVisible)
				return;
			var indent = new string(' ', depth * 2);
			var line = Describe(e, out bool leaf);
			if (line != null)
				lines.Add(indent + line);
			foreach (var s in NativeOf<IShowable>(ViewOf(e)))
				lines.Add(indent + (line == null ? "" : "  ") + s.Describe());
			if (e is Page page)
				foreach (var t in page.ToolbarItems)
					lines.Add(indent + $"  toolbar {Quote(t.Text)}{Named(t)}{State(t)}");
			if (e is ListView lv)
				foreach (var i in Items(lv.ItemsSource))
					lines.Add(indent + $"  item {Quote(ItemText(i))}{(Equals(i, lv.SelectedItem) ? " (selected)" : "")}");
			if (leaf)
				return;
			foreach (var c in Platform.Children(e))
				ShowTree(c, e is Page ? depth + 1 : depth, lines);
		}

		static string Describe(Element e, out bool leaf)
		{
			leaf = true;
			string dis = Enabled(e) ? "" : " (disabled)";
			switch (e)
			{
				case Page p:
					leaf = false;
					return $"page {p.GetType().Name}{(string.IsNullOrEmpty(p.Title) ? "" : " " + Quote(p.Title))}"
						+ (p.BackgroundColor.IsDefault ? "" : " background " + p.BackgroundColor.ToHex());
				case Label l:
					var text = l.FormattedText?.ToString() ?? l.Text;
					return string.IsNullOrEmpty(text) ? null : $"label {Quote(text)}{Named(l)}";
				case Button b:
					return string.IsNullOrEmpty(b.Text) && NameOf(b) == null ? null : $"button {Quote(ButtonText(b))}{Named(b)}{State(b)}";
				case ImageButton ib:
					return $"button{Named(ib)}{State(ib)}";
				case Layout<View> layout when InnerButton(layout) is Button inner:
					return $"button {Quote(Texts(layout))}{Named(layout)}{State(inner)}";
				case InputView input:
					var kind = input is Entry ? "entry" : input is SearchBar ? "search" : "editor";
					var empty = string.IsNullOrEmpty(input.Text) && !string.IsNullOrEmpty(input.Placeholder) ? $" (placeholder {Quote(input.Placeholder)})" : "";
					return $"{kind}{Named(input)} {Quote(input.Text ?? "")}{empty}{dis}";
				case Picker picker:
					var sel = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? Quote(picker.Items[picker.SelectedIndex]) : "(none)";
					return $"picker{Named(picker)}{(string.IsNullOrEmpty(picker.Title) ? "" : " " + Quote(picker.Title))}: {sel} ({picker.Items.Count} items){dis}";
				case Switch sw:
					return $"switch{Named(sw)} {(sw.IsToggled ? "on" : "off")}{dis}";
				case CheckBox cb:
					return $"checkbox{Named(cb)} {(cb.IsChecked ? "checked" : "unchecked")}{dis}";
				case ActivityIndicator ai:
					return ai.IsRunning ? "busy" : null;
				case ListView lv:
					return $"list{Named(lv)}{dis}";
			}
			leaf = false;
			var prop = e.GetType().GetField("TextProperty", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;
			if (prop != null && prop.ReturnType == typeof(string))
				return $"{e.GetType().Name}{Named(e)} {Quote((string)e.GetValue(prop) ?? "")}{dis}";
			return null;
		}
	}
}
