// Stand-in for macOS: the members of Apple's AppKit (Xamarin.Mac) that the program calls. Nothing is drawn:
// windows, views and menus are plain objects; panels, sheets and window commands report on the host log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Stubs.MacOS;

namespace AppKit
{
	[Flags]
	public enum NSWindowStyle : ulong
	{
		Borderless = 0, Titled = 1, Closable = 2, Miniaturizable = 4, Resizable = 8, FullScreenWindow = 1 << 14,
	}

	public enum NSBackingStore : ulong { Retained, Nonretained, Buffered }
	public enum NSWindowTitleVisibility : long { Visible, Hidden }
	public enum NSModalResponse : long { OK = 1, Cancel = 0, Stop = -1000, Abort = -1001, Continue = -1002 }
	public enum NSPrintingOrientation : ulong { Portrait, Landscape }

	public class NSResponder : NSObject
	{
		/// <summary>
		/// AcceptsFirstResponder returns true here for every responder, while AppKit's NSResponder
		/// returns false unless a subclass overrides it.
		/// </summary>
		public virtual bool AcceptsFirstResponder() => true;
		public virtual bool BecomeFirstResponder() => true;
		public virtual bool ResignFirstResponder() => true;
		public virtual NSResponder NextResponder => null;
	}

	public class NSView : NSResponder
	{
		readonly List<NSView> subviews = new List<NSView>();
		internal NSWindow window;

		public NSView() { }
		public NSView(CGRect frameRect) { Frame = frameRect; }

		public CGRect Frame { get; set; }
		/// <summary>
		/// Bounds is always derived from Frame here, with origin zero and the frame's size; in
		/// AppKit a view's bounds can be set apart from its frame.
		/// </summary>
		public CGRect Bounds => new CGRect(0, 0, Frame.Width, Frame.Height);
		public bool Hidden { get; set; }
		public NSView Superview { get; private set; }
		public NSView[] Subviews => subviews.ToArray();
		public NSWindow Window => window ?? Superview?.Window;
		public override NSResponder NextResponder => (NSResponder)Superview ?? window;

		public virtual void AddSubview(NSView aView)
		{
			if (aView == null || aView.Superview == this)
				return;
			aView.RemoveFromSuperview();
			subviews.Add(aView);
			aView.Superview = this;
		}

		public virtual void RemoveFromSuperview()
		{
			var parent = Superview;
			if (parent == null)
				return;
			var w = Window;
			if (w != null && w.FirstResponder is NSView fr && fr.IsDescendantOf(this))
				w.MakeFirstResponder(null);
			parent.subviews.Remove(this);
			Superview = null;
		}

		public bool IsDescendantOf(NSView aView)
		{
			for (var v = this; v != null; v = v.Superview)
				if (v == aView)
					return true;
			return false;
		}
	}

	public class NSAppearance : NSObject
	{
		public static readonly NSString NameAqua = new NSString("NSAppearanceNameAqua");
		public static readonly NSString NameDarkAqua = new NSString("NSAppearanceNameDarkAqua");
		public static readonly NSString NameVibrantLight = new NSString("NSAppearanceNameVibrantLight");
		public static readonly NSString NameVibrantDark = new NSString("NSAppearanceNameVibrantDark");

		NSAppearance(string name) { Name = name; }
		public string Name { get; }
		public static NSAppearance GetAppearance(NSString name) => name == null ? null : new NSAppearance(name);
		public override string ToString() => Name;
	}

	public class NSWindow : NSResponder
	{
		NSAppearance appearance;

		public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
		{
			// Frame is the content rectangle itself here, so a titled window has no room for its
			// title bar, unlike AppKit, where the frame encloses the content plus the title bar.
			Frame = contentRect;
			StyleMask = aStyle;
			ContentView = new NSView(new CGRect(0, 0, contentRect.Width, contentRect.Height)) { window = this };
			FirstResponder = this;
			NSApplication.SharedApplication.windows.Add(this);
		}

		public string Title { get; set; } = "";
		public NSWindowTitleVisibility TitleVisibility { get; set; }
		public NSWindowStyle StyleMask { get; set; }
		public CGRect Frame { get; set; }
		public NSView ContentView { get; set; }
		public NSView InitialFirstResponder { get; set; }
		public NSResponder FirstResponder { get; private set; }
		public bool IsVisible { get; private set; }
		public bool IsMiniaturized { get; private set; }
		public bool IsZoomed { get; private set; }
		public bool IsKeyWindow => NSApplication.SharedApplication.KeyWindow == this;
		public override NSResponder NextResponder => NSApplication.SharedApplication;

		public NSAppearance Appearance
		{
			get => appearance;
			set
			{
				if (appearance?.Name != value?.Name)
					Host.Log("[window] appearance " + (value?.Name ?? "default"));
				appearance = value;
			}
		}

		/// <summary>Null makes the content's first view (else the window) the first responder.</summary>
		public bool MakeFirstResponder(NSResponder aResponder)
		{
			// Given null, this stub picks InitialFirstResponder when it lies in this window, while
			// AppKit makes the window itself first responder. The return values of
			// ResignFirstResponder and BecomeFirstResponder are ignored here and true always comes
			// back; AppKit returns false and keeps the old responder when either refuses.
			var target = aResponder ?? (InitialFirstResponder?.Window == this ? InitialFirstResponder : null) ?? (NSResponder)this;
			var old = FirstResponder;
			if (target == old)
				return true;
			FirstResponder = target;
			if (old != this)
				old?.ResignFirstResponder();
			if (target != this)
				target.BecomeFirstResponder();
			return true;
		}

		public void MakeKeyAndOrderFront(NSObject sender)
		{
			IsVisible = true;
			NSApplication.SharedApplication.KeyWindow = this;
		}

		/// <summary>
		/// Display draws nothing in this stub; AppKit's display draws the window's views at once.
		/// </summary>
		public void Display() { }

		[Export("toggleFullScreen:")]
		public void ToggleFullScreen(NSObject sender)
		{
			StyleMask ^= NSWindowStyle.FullScreenWindow;
			Host.Log("[window] full screen " + ((StyleMask & NSWindowStyle.FullScreenWindow) != 0 ? "on" : "off"));
		}

		[Export("performMiniaturize:")]
		public void PerformMiniaturize(NSObject sender) { IsMiniaturized = true; Host.Log("[window] minimize"); }

		[Export("performZoom:")]
		public void PerformZoom(NSObject sender) { IsZoomed = !IsZoomed; Host.Log("[window] zoom " + (IsZoomed ? "on" : "off")); }

		/// <summary>
		/// PerformClose goes straight to Close here, without the close-button check and the
		/// delegate's windowShouldClose question that AppKit's performClose makes first.
		/// </summary>
		[Export("performClose:")]
		public void PerformClose(NSObject sender) => Close();

		/// <summary>Closes the window; after the last one the delegate decides whether the application ends.</summary>
		public void Close()
		{
			var app = NSApplication.SharedApplication;
			if (!app.windows.Remove(this))
				return;
			IsVisible = false;
			Host.Log("[window] close");
			if (app.KeyWindow == this)
				app.KeyWindow = app.windows.LastOrDefault(w => w.IsVisible);
			if (app.windows.Any(w => w.IsVisible) || app.Delegate == null)
				return;
			if (Messaging.TrySend(app.Delegate, "applicationShouldTerminateAfterLastWindowClosed:", out var r, app) && r is true)
				app.Terminate(this);
		}
	}

	public class NSApplicationDelegate : NSObject
	{
		[Export("applicationDidFinishLaunching:")] public virtual void DidFinishLaunching(NSNotification notification) { }
		[Export("applicationDidBecomeActive:")] public virtual void DidBecomeActive(NSNotification notification) { }
		[Export("applicationDidResignActive:")] public virtual void DidResignActive(NSNotification notification) { }
		[Export("applicationWillTerminate:")] public virtual void WillTerminate(NSNotification notification) { }
		[Export("application:openFile:")] public virtual bool OpenFile(NSApplication sender, string filename) => false;
		[Export("applicationShouldTerminateAfterLastWindowClosed:")] public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;
	}

	public class NSApplication : NSResponder
	{
		static NSApplication shared;
		internal readonly List<NSWindow> windows = new List<NSWindow>();

		public static NSApplication SharedApplication => shared ?? (shared = new NSApplication());
		public static bool CheckForIllegalCrossThreadCalls { get; set; }
		public NSApplicationDelegate Delegate { get; set; }
		public NSObject ServicesProvider { get; set; }
		public NSMenu MainMenu { get; set; }
		public NSWindow KeyWindow { get; internal set; }
		public NSWindow MainWindow => KeyWindow ?? windows.FirstOrDefault(w => w.IsVisible);
		public NSWindow[] Windows => windows.ToArray();
		public bool Active { get; internal set; }

		/// <summary>Makes the calling thread the main thread.</summary>
		public static void Init() => MainLoop.ClaimCurrentThread();

		/// <summary>Loads the menu bar from Main.storyboard, launches the delegate, then runs the main loop on
		/// the commands of standard input until quit or end of input. Does not return.</summary>
		public static void Main(string[] args)
		{
			Init();
			var app = SharedApplication;
			var storyboard = Path.Combine(AppContext.BaseDirectory, "Main.storyboard");
			if (File.Exists(storyboard))
				app.MainMenu = LoadMainMenu(storyboard);
			else
				Console.Error.WriteLine("[host] no Main.storyboard in " + AppContext.BaseDirectory);
			Host.StartInputReader(Console.In);
			MainLoop.Post(() =>
			{
				app.Delegate?.DidFinishLaunching(NSNotification.FromName("NSApplicationDidFinishLaunchingNotification", app));
				app.Active = true;
				app.Delegate?.DidBecomeActive(NSNotification.FromName("NSApplicationDidBecomeActiveNotification", app));
			});
			// When the command loop returns, the process exits with code 0; AppKit's application
			// main never returns and ends the process only through terminate.
			Host.RunCommandLoop();
			Console.Out.Flush();
			Environment.Exit(0);
		}

		/// <summary>Reads the menu bar of a (simplified) storyboard: the first &lt;menu&gt;; each &lt;menuItem title=
		/// identifier= action= keyEquivalent= [enabled="NO"] [isSeparatorItem="YES"]&gt; may hold a &lt;menu&gt; (its
		/// submenu); items may sit in an &lt;items&gt; element.</summary>
		public static NSMenu LoadMainMenu(string file)
		{
			var root = XDocument.Load(file).Descendants("menu").FirstOrDefault();
			return root == null ? new NSMenu() : ReadMenu(root);
		}

		static NSMenu ReadMenu(XElement e)
		{
			var menu = new NSMenu((string)e.Attribute("title") ?? "");
			foreach (var i in e.Elements().SelectMany(c => c.Name == "items" ? c.Elements() : new[] { c }).Where(c => c.Name == "menuItem"))
			{
				if ((string)i.Attribute("isSeparatorItem") == "YES")
				{
					menu.AddItem(NSMenuItem.SeparatorItem);
					continue;
				}
				var action = (string)i.Attribute("action");
				var item = new NSMenuItem((string)i.Attribute("title") ?? "", action == null ? null : new Selector(action), (string)i.Attribute("keyEquivalent") ?? "")
				{
					Identifier = (string)i.Attribute("identifier"),
					Enabled = (string)i.Attribute("enabled") != "NO",
				};
				if (i.Element("menu") is XElement sub)
					item.Submenu = ReadMenu(sub);
				menu.AddItem(item);
			}
			return menu;
		}

		/// <summary>
		/// Terminate here neither asks the delegate's applicationShouldTerminate nor ends the
		/// process: it raises WillTerminate once and returns, whereas AppKit's terminate asks first
		/// and then exits without returning.
		/// </summary>
		[Export("terminate:")]
		public void Terminate(NSObject sender)
		{
			if (Host.Terminating)
				return;
			Host.Log("[app] terminate");
			Host.Terminating = true;
			Delegate?.WillTerminate(NSNotification.FromName("NSApplicationWillTerminateNotification", this));
		}

		public void ActivateIgnoringOtherApps(bool flag) { }
		[Export("hide:")] public void Hide(NSObject sender) => Host.Log("[app] hide");
		[Export("hideOtherApplications:")] public void HideOtherApplications(NSObject sender) => Host.Log("[app] hide others");
		[Export("unhideAllApplications:")] public void UnhideAllApplications(NSObject sender) => Host.Log("[app] show all");
		[Export("arrangeInFront:")] public void ArrangeInFront(NSObject sender) => Host.Log("[window] bring all to front");
		[Export("orderFrontStandardAboutPanel:")] public void OrderFrontStandardAboutPanel(NSObject sender) => Host.Log("[app] about panel");
	}

	public class NSMenu : NSObject
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem>();

		public NSMenu() { }
		public NSMenu(string aTitle) { Title = aTitle; }

		public string Title { get; set; } = "";
		public nint Count => items.Count;
		public NSMenuItem[] Items => items.ToArray();
		public NSMenuItem ItemAt(nint index) => index >= 0 && index < items.Count ? items[(int)index] : null;
		public nint IndexOf(NSMenuItem item) => items.IndexOf(item);
		public void AddItem(NSMenuItem newItem) => InsertItem(newItem, items.Count);

		public void InsertItem(NSMenuItem newItem, nint index)
		{
			if (newItem.Menu != null)
				throw new InvalidOperationException($"Item to be inserted into menu already is in another menu: {newItem.Title}");
			newItem.Menu = this;
			items.Insert((int)index, newItem);
		}

		public void RemoveItem(NSMenuItem item) { if (items.Remove(item)) item.Menu = null; }
		public void SetSubmenu(NSMenu aMenu, NSMenuItem anItem) => anItem.Submenu = aMenu;
	}

	public class NSMenuItem : NSObject
	{
		public NSMenuItem() { }
		public NSMenuItem(string title) { Title = title; }
		public NSMenuItem(string title, Selector selectorAction, string charCode) { Title = title; Action = selectorAction; KeyEquivalent = charCode ?? ""; }
		public NSMenuItem(string title, EventHandler handler) { Title = title; Activated += handler; }

		public event EventHandler Activated;
		public string Title { get; set; } = "";
		public string Identifier { get; set; }
		public bool Enabled { get; set; } = true;
		public Selector Action { get; set; }
		public NSObject Target { get; set; }
		public string KeyEquivalent { get; set; } = "";
		public nint State { get; set; }
		public bool IsSeparatorItem { get; private set; }
		public NSMenu Menu { get; internal set; }
		public NSMenu Submenu { get; set; }
		public bool HasSubmenu => Submenu != null;

		/// <summary>A new separator at each call, as in AppKit.</summary>
		public static NSMenuItem SeparatorItem => new NSMenuItem { IsSeparatorItem = true };

		internal bool HasActivated => Activated != null;

		internal bool RaiseActivated() { Activated?.Invoke(this, EventArgs.Empty); return Activated != null; }
	}

	public class NSPasteboard : NSObject
	{
		public static readonly NSString NSPasteboardTypeString = new NSString("public.utf8-plain-text");
		public static readonly NSString NSStringType = new NSString("NSStringPboardType");
		/// <summary>
		/// The general pasteboard lives only inside this process, not shared with other
		/// applications as AppKit's system pasteboard is.
		/// </summary>
		static readonly NSPasteboard general = new NSPasteboard("Apple CFPasteboard general");
		readonly Dictionary<string, string> data = new Dictionary<string, string>();

		NSPasteboard(string name) { Name = name; }
		public static NSPasteboard GeneralPasteboard => general;
		public static NSPasteboard CreateWithUniqueName() => new NSPasteboard(Guid.NewGuid().ToString());
		public string Name { get; }
		public nint ChangeCount { get; private set; }
		public string[] Types { get { lock (data) return data.Keys.ToArray(); } }

		// The legacy NSStringPboardType is the plain-text type.
		static string Type(string t) => t == NSStringType ? NSPasteboardTypeString : t;

		public nint ClearContents() { lock (data) { data.Clear(); return ++ChangeCount; } }

		public bool SetStringForType(string str, string dataType)
		{
			lock (data) { data[Type(dataType)] = str; ChangeCount++; }
			if (this == general)
				Host.Log("[pasteboard] " + Host.Quote(str));
			return true;
		}

		public string GetStringForType(string dataType) { lock (data) return data.TryGetValue(Type(dataType), out var s) ? s : null; }
	}

	/// <summary>The installed font families: this machine's fontconfig list (fc-list).</summary>
	public class NSFontManager : NSObject
	{
		public static NSFontManager SharedFontManager { get; } = new NSFontManager();

		public string[] AvailableFontFamilies
		{
			get
			{
				// Families come from running fc-list here, the first name of each line,
				// deduplicated and sorted, and the list is empty when fc-list cannot start; AppKit
				// lists the families registered with the system.
				try
				{
					var fcList = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("fc-list", ": family") { RedirectStandardOutput = true, UseShellExecute = false });
					var families = fcList.StandardOutput.ReadToEnd().Split('\n').Select(l => l.Split(',')[0].Trim()).Where(f => f.Length > 0);
					fcList.WaitForExit();
					return families.Distinct().OrderBy(f => f).ToArray();
				}
				catch (System.ComponentModel.Win32Exception)
				{
					return new string[0];
				}
			}
		}
	}

	/// <summary>The recent documents, kept in $HOME/.config/JustTranslate/recent.json.</summary>
	public class NSDocumentController : NSObject
	{
		static readonly NSDocumentController shared = new NSDocumentController();
		public static NSDocumentController SharedDocumentController => shared;
		/// <summary>
		/// The limit is fixed at 10 here, while AppKit takes it from the user's preference.
		/// </summary>
		public nint MaximumRecentDocumentCount => 10;
		static string File => Path.Combine(NSUserDefaults.ConfigFolder, "recent.json");

		static List<string> Load() => System.IO.File.Exists(File) ? JsonSerializer.Deserialize<List<string>>(System.IO.File.ReadAllText(File)) : new List<string>();

		static void Save(List<string> list)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(File));
			System.IO.File.WriteAllText(File, JsonSerializer.Serialize(list));
		}

		public NSUrl[] RecentDocumentUrls => Load().Select(s => new NSUrl(s)).ToArray();

		public void NoteNewRecentDocumentURL(NSUrl url)
		{
			var list = Load();
			list.Remove(url.AbsoluteString);
			list.Insert(0, url.AbsoluteString);
			Save(list.Take((int)MaximumRecentDocumentCount).ToList());
		}

		[Export("clearRecentDocuments:")]
		public void ClearRecentDocuments(NSObject sender) => Save(new List<string>());
	}

	public class NSPrintInfo : NSObject
	{
		public static NSPrintInfo SharedPrintInfo { get; set; } = new NSPrintInfo();
		public string PaperName { get; set; } = "A4";
		public CGSize PaperSize { get; set; } = new CGSize(595, 842);
		public NSPrintingOrientation Orientation { get; set; }
	}

	public class NSPageLayout : NSObject
	{
		/// <summary>
		/// The sheet completes at once: the settings are only logged and onComplete runs before
		/// BeginSheet returns, while AppKit shows a sheet and calls back after the user closes it.
		/// </summary>
		public void BeginSheet(NSPrintInfo printInfo, NSWindow docWindow, Action onComplete)
		{
			Host.Log($"[page layout] {printInfo.PaperName} {printInfo.PaperSize}, {printInfo.Orientation.ToString().ToLowerInvariant()}");
			onComplete?.Invoke();
		}

		public nint RunModal() { BeginSheet(NSPrintInfo.SharedPrintInfo, null, null); return (nint)(long)NSModalResponse.OK; }
	}

	/// <summary>Prints "[save panel]" and takes the path from the next input line (empty = Cancel).</summary>
	public class NSSavePanel : NSResponder
	{
		public static NSSavePanel SavePanel => new NSSavePanel();
		public string Title { get; set; }
		public string Message { get; set; }
		public string NameFieldStringValue { get; set; } = "";
		public string[] AllowedFileTypes { get; set; }
		public bool CanCreateDirectories { get; set; } = true;
		public NSUrl DirectoryUrl { get; set; }
		public NSUrl Url { get; protected set; }
		protected virtual string Kind => "save panel";

		public virtual nint RunModal()
		{
			Host.Log($"[{Kind}]");
			var line = Host.ReadPanelInput()?.Trim();
			if (string.IsNullOrEmpty(line))
			{
				Host.Log($"[{Kind}] cancel");
				return (nint)(long)NSModalResponse.Cancel;
			}
			Accept(Path.GetFullPath(line.StartsWith("~/") ? Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "", line.Substring(2)) : line));
			return (nint)(long)(Url == null ? NSModalResponse.Cancel : NSModalResponse.OK);
		}

		protected virtual void Accept(string path)
		{
			if (AllowedFileTypes?.Length > 0 && Path.GetExtension(path).Length == 0)
				path += "." + AllowedFileTypes[0];
			NameFieldStringValue = Path.GetFileName(path);
			Url = NSUrl.FromFilename(path);
		}

		/// <summary>
		/// This BeginSheet blocks for the input line and calls onComplete before returning;
		/// AppKit's returns at once and calls the handler later.
		/// </summary>
		public void BeginSheet(NSWindow window, Action<nint> onComplete) => onComplete?.Invoke(RunModal());
	}

	public class NSOpenPanel : NSSavePanel
	{
		public static NSOpenPanel OpenPanel => new NSOpenPanel();
		public bool CanChooseFiles { get; set; } = true;
		public bool CanChooseDirectories { get; set; }
		public bool AllowsMultipleSelection { get; set; }
		public NSUrl[] Urls { get; private set; } = new NSUrl[0];
		protected override string Kind => "open panel";

		/// <summary>
		/// Only existence is checked here: AllowedFileTypes and CanChooseFiles filter nothing and
		/// Urls holds one path at most, unlike AppKit's panel, which offers only the allowed files.
		/// </summary>
		protected override void Accept(string path)
		{
			if (!File.Exists(path) && !(CanChooseDirectories && Directory.Exists(path)))
			{
				Host.Log($"[{Kind}] no such file: {path}");
				Url = null;
				return;
			}
			Url = NSUrl.FromFilename(path);
			Urls = new[] { Url };
		}
	}
}
