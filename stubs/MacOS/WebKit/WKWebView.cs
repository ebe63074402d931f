// WebKit stand-in on headless Chromium: WKWebView hands its page to PuppeteerSharp driving Debian's chromium
// (one headless browser per process, one page per web view). Script messages, user scripts, loads and
// JavaScript evaluation keep Apple's API shape; delegate and handler calls are posted to the creating thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using PuppeteerSharp;

namespace WebKit
{
	public class WKWebView : NSView, Stubs.MacOS.ITextInputTarget, Stubs.MacOS.IShowable
	{
		const string PostFunction = "__webkitPostMessage";
		static readonly bool debug = Environment.GetEnvironmentVariable("WEBVIEW_DEBUG") == "1";
		static readonly object browserLock = new object();
		static Task<IBrowser> browser;
		static string tempDir;
		static int fileCount;
		static bool exitHooked;

		readonly SynchronizationContext context = SynchronizationContext.Current;
		readonly object queueLock = new object();
		readonly List<string> scriptIds = new List<string>();
		Task<IPage> page;
		Task pending = Task.CompletedTask;
		Func<IPage, Task<string>> lastLoad;
		int loads, syncedVersion = -1;

		public WKWebView(CGRect frame, WKWebViewConfiguration configuration)
		{
			Frame = frame;
			Configuration = configuration ?? new WKWebViewConfiguration();
		}

		public WKWebViewConfiguration Configuration { get; }
		public IWKNavigationDelegate NavigationDelegate { get; set; }
		public IWKUIDelegate UIDelegate { get; set; }
		public NSUrl Url { get; private set; }
		public string Title { get; private set; }
		public bool IsLoading => Volatile.Read(ref loads) > 0;

		// ---- the browser (one per process) ----

		// Debian's browser binary (/usr/bin/chromium is a shell-script wrapper); CHROMIUM_PATH overrides it.
		static string ChromiumPath => Environment.GetEnvironmentVariable("CHROMIUM_PATH") is { Length: > 0 } p ? p : "/usr/lib/chromium/chromium";

		static string TempDir()
		{
			lock (browserLock)
				return tempDir ??= Directory.CreateTempSubdirectory("webkit-chromium-").FullName;
		}

		static Task<IBrowser> GetBrowser()
		{
			var dir = TempDir();
			lock (browserLock)
			{
				if (browser != null && !browser.IsFaulted && !browser.IsCanceled)
					return browser;
				if (!exitHooked)
					AppDomain.CurrentDomain.ProcessExit += (s, e) => ShutdownBrowser();
				exitHooked = true;
				return browser = Puppeteer.LaunchAsync(new LaunchOptions
				{
					Headless = true,
					ExecutablePath = ChromiumPath,
					Pipe = true,
					UserDataDir = Path.Combine(dir, "profile"),
					Args = new[] { "--no-sandbox", "--no-proxy-server", "--no-zygote", "--disable-gpu", "--disable-dev-shm-usage",
						"--disable-background-networking", "--disable-component-update", "--disable-sync", "--no-first-run" },
				});
			}
		}

		// Closes the browser (waits a few seconds, then kills it) and deletes its temporary folder.
		public static void ShutdownBrowser()
		{
			Task<IBrowser> b;
			string dir;
			lock (browserLock) { b = browser; dir = tempDir; browser = null; tempDir = null; }
			if (b != null)
				Task.Run(async () =>
				{
					var br = await b;
					try { await br.CloseAsync().WaitAsync(TimeSpan.FromSeconds(5)); }
					finally { if (br.Process is { HasExited: false } pr) pr.Kill(true); }
				}).ContinueWith(t => { }).Wait(TimeSpan.FromSeconds(15));
			try { if (dir != null) Directory.Delete(dir, true); } catch (Exception) { }
		}

		static void Log(string text) => Console.Error.WriteLine("[webview] " + text);

		// ---- this view's page ----

		Task<IPage> GetPage()
		{
			lock (queueLock)
			{
				if (page == null || page.IsFaulted || page.IsCanceled || page.IsCompletedSuccessfully && page.Result.IsClosed)
					page = CreatePage();
				return page;
			}
		}

		async Task<IPage> CreatePage()
		{
			var p = await (await GetBrowser().ConfigureAwait(false)).NewPageAsync().ConfigureAwait(false);
			syncedVersion = -1;
			scriptIds.Clear();
			if (debug)
			{
				p.Console += (s, e) => Log(e.Message.Type + ": " + e.Message.Text);
				p.PageError += (s, e) => Log("error: " + e.Message);
			}
			p.Dialog += (s, e) =>
			{
				if (debug) Log("dialog: " + e.Dialog.Message);
				_ = e.Dialog.Accept(e.Dialog.DefaultValue);
			};
			await p.EmulateFocusedPageAsync(true).ConfigureAwait(false);
			if (!(Configuration.Preferences?.JavaScriptEnabled ?? true))
				await p.SetJavaScriptEnabledAsync(false).ConfigureAwait(false);
			// Bindings take effect for documents loaded after this call: it runs before the first navigation.
			await p.ExposeFunctionAsync<string, string, bool>(PostFunction, (name, body) =>
			{
				var ucc = Configuration.UserContentController;
				var message = new WKScriptMessage(name, body == null ? null : new NSString(body), this);
				OnMain(() => ucc.Find(name)?.DidReceiveScriptMessage(ucc, message));
				return true;
			}).ConfigureAwait(false);
			return p;
		}

		// Installs window.webkit.messageHandlers and the user scripts for the documents loaded from now on.
		async Task SyncScripts(IPage p)
		{
			int version = Configuration.UserContentController.Snapshot(out var names, out var scripts);
			if (version == syncedVersion) return;
			foreach (var id in scriptIds) await p.RemoveScriptToEvaluateOnNewDocumentAsync(id).ConfigureAwait(false);
			scriptIds.Clear();
			var sources = new List<string> { "(function(n){var h=(window.webkit=window.webkit||{}).messageHandlers={};"
				+ "n.forEach(function(k){h[k]={postMessage:function(b){window." + PostFunction
				+ "(k,b==null?null:typeof b==='string'?b:JSON.stringify(b));}};});})(" + JsonSerializer.Serialize(names) + ");" };
			foreach (var s in scripts) sources.Add(s.PageSource());
			foreach (var src in sources) scriptIds.Add((await p.EvaluateExpressionOnNewDocumentAsync(src).ConfigureAwait(false)).Identifier);
			syncedVersion = version;
		}

		void OnMain(Action action)
		{
			if (context != null) context.Post(_ => action(), null);
			else try { action(); } catch (Exception e) { Log(e.ToString()); }
		}

		// ---- loads: queued, each waits for the one before ----

		WKNavigation Load(Func<IPage, Task<string>> navigate)
		{
			var nav = new WKNavigation();
			Interlocked.Increment(ref loads);
			lock (queueLock)
			{
				lastLoad = navigate;
				pending = pending.ContinueWith(_ => RunLoad(nav, navigate), TaskScheduler.Default).Unwrap();
			}
			return nav;
		}

		async Task RunLoad(WKNavigation nav, Func<IPage, Task<string>> navigate)
		{
			OnMain(() => NavigationDelegate?.DidStartProvisionalNavigation(this, nav));
			bool ok = false;
			try
			{
				var p = await GetPage().ConfigureAwait(false);
				await SyncScripts(p).ConfigureAwait(false);
				Url = new NSUrl(await navigate(p).ConfigureAwait(false) ?? p.Url);
				Title = await p.GetTitleAsync().ConfigureAwait(false);
				ok = true;
			}
			catch (Exception e) { Log("load failed: " + e.Message); }
			Interlocked.Decrement(ref loads);
			OnMain(() => { if (ok) NavigationDelegate?.DidFinishNavigation(this, nav); else NavigationDelegate?.DidFailNavigation(this, nav, null); });
		}

		async Task<IPage> LoadedPage()
		{
			Task p;
			lock (queueLock) p = pending;
			await p.ConfigureAwait(false);
			return await GetPage().ConfigureAwait(false);
		}

		// The HTML goes to a temporary UTF-8 file (a real navigation, so user scripts run at document start) with a
		// <base href> of baseUrl; Url then reports baseUrl (or about:blank).
		public WKNavigation LoadHtmlString(string htmlString, NSUrl baseUrl)
		{
			var file = Path.Combine(TempDir(), "page-" + Interlocked.Increment(ref fileCount) + ".html");
			var html = WithBase(htmlString ?? "", baseUrl);
			return Load(async p =>
			{
				File.WriteAllText(file, html, new UTF8Encoding(true));
				await p.GoToAsync(new Uri(file).AbsoluteUri).ConfigureAwait(false);
				return baseUrl?.AbsoluteString ?? "about:blank";
			});
		}

		static string WithBase(string html, NSUrl baseUrl)
		{
			if (baseUrl == null || Regex.IsMatch(html, @"<base[\s>]", RegexOptions.IgnoreCase))
				return html;
			var href = baseUrl.AbsoluteString;
			if (href.StartsWith("file:", StringComparison.OrdinalIgnoreCase) && !href.EndsWith("/") && Directory.Exists(baseUrl.Path))
				href += "/";
			var tag = "<base href=\"" + System.Net.WebUtility.HtmlEncode(href) + "\">";
			foreach (var pattern in new[] { @"<head(\s[^>]*)?>", @"<html(\s[^>]*)?>", @"<!doctype[^>]*>" })
			{
				var m = Regex.Match(html, pattern, RegexOptions.IgnoreCase);
				if (m.Success) return html.Insert(m.Index + m.Length, tag);
			}
			return tag + html;
		}

		public WKNavigation LoadRequest(NSUrlRequest request) => LoadUrl(request.Url);

		public WKNavigation LoadFileUrl(NSUrl url, NSUrl readAccessUrl) => LoadUrl(url);

		WKNavigation LoadUrl(NSUrl url) => Load(async p =>
		{
			await p.GoToAsync(url.AbsoluteString).ConfigureAwait(false);
			return null;
		});

		public WKNavigation Reload()
		{
			Func<IPage, Task<string>> last;
			lock (queueLock) last = lastLoad;
			return last == null ? null : Load(last);
		}

		public WKNavigation GoBack() => Load(async p =>
		{
			await p.GoBackAsync().ConfigureAwait(false);
			return null;
		});

		// ---- JavaScript ----

		// Waits for the pending load. Result: null for undefined/null/functions, strings as they are, numbers and
		// booleans as their text, objects as JSON (all NSString); promises are awaited.
		// Scripts run in the order they are given, as in WebKit: each waits for the one before (0.2 s at most, so a
		// script that waits for the page's own calls into C# cannot block the others).
		readonly object evaluationLock = new object();
		Task evaluationTail = Task.CompletedTask;

		public Task<NSObject> EvaluateJavaScriptAsync(string javascript)
		{
			lock (evaluationLock)
			{
				var previous = evaluationTail;
				var run = Task.Run(async () =>
				{
					await Task.WhenAny(previous, Task.Delay(200)).ConfigureAwait(false);
					return await EvaluateNowAsync(javascript).ConfigureAwait(false);
				});
				evaluationTail = run;
				return run;
			}
		}

		async Task<NSObject> EvaluateNowAsync(string javascript)
		{
			var p = await LoadedPage().ConfigureAwait(false);
			string result;
			try
			{
				result = await p.EvaluateExpressionAsync<string>("(async()=>{const v=await (0,eval)(" + JsonSerializer.Serialize(javascript ?? "")
					+ ");if(v==null||typeof v==='function')return null;if(typeof v==='string')return v;"
					+ "if(typeof v!=='object')return String(v);try{return JSON.stringify(v);}catch(e){return String(v);}})()").ConfigureAwait(false);
			}
			catch (PuppeteerException e) { throw new WKJavaScriptException(e.Message, e); }
			return result == null ? null : (NSObject)new NSString(result);
		}

		// The handler runs on the creating thread; error is always null (a failure gives a null result).
		public void EvaluateJavaScript(string javascript, WKJavascriptEvaluationResult completionHandler)
		{
			EvaluateJavaScriptAsync(javascript).ContinueWith(t =>
			{
				if (t.IsFaulted && debug) Log("evaluate failed: " + t.Exception.GetBaseException().Message);
				var result = t.IsCompletedSuccessfully ? t.Result : null;
				if (completionHandler != null) OnMain(() => completionHandler(result, null));
			}, TaskScheduler.Default);
		}

		// Printing (printOperationWithPrintInfo:): the operation writes the page to a PDF file.
		public NSPrintOperation GetPrintOperation(NSPrintInfo printInfo) => new NSPrintOperation(printInfo, file => Task.Run(async () =>
		{
			var p = await LoadedPage().ConfigureAwait(false);
			await p.PdfAsync(file, new PdfOptions { Width = printInfo.PaperSize.Width / 72 + "in", Height = printInfo.PaperSize.Height / 72 + "in" }).ConfigureAwait(false);
		}));

		// ---- host stand-in ----

		// Types into the focused element (else the CodeMirror editor, a contenteditable, a text field); "\n" = Enter.
		public Task TypeAsync(string text) => Task.Run(async () =>
		{
			var p = await LoadedPage().ConfigureAwait(false);
			await p.EvaluateExpressionAsync<bool>("(()=>{const a=document.activeElement;const t=a&&a!==document.body&&a!==document.documentElement?a:"
				+ "document.querySelector('.CodeMirror textarea')||document.querySelector('[contenteditable]')||document.querySelector('textarea,input');"
				+ "if(t)t.focus();return !!t;})()").ConfigureAwait(false);
			var lines = (text ?? "").Replace("\r", "").Split('\n');
			for (int i = 0; i < lines.Length; i++)
			{
				if (i > 0) await p.Keyboard.PressAsync("Enter").ConfigureAwait(false);
				if (lines[i].Length > 0) await p.Keyboard.TypeAsync(lines[i]).ConfigureAwait(false);
			}
		});

		// "webview <title or url>[ misspelled: a, b]"; blocks at most 2 s and never needs the calling thread.
		public string Describe()
		{
			string[] info = null;
			var current = page;
			if (current != null)
			{
				var t = Task.Run(async () => JsonSerializer.Deserialize<string[]>(await (await current.ConfigureAwait(false)).EvaluateExpressionAsync<string>(
					"(()=>{const w=window.misspelledWords;let m=null;if(w!=null)m=typeof w==='string'?[w]:"
					+ "typeof w[Symbol.iterator]==='function'?Array.from(w):Object.keys(w);"
					+ "return JSON.stringify([document.title,m?m.join(', '):'']);})()").ConfigureAwait(false)));
				try { if (t.Wait(TimeSpan.FromSeconds(2))) info = t.Result; } catch (Exception) { }
			}
			var title = info != null ? info[0] : Title;
			var line = "webview " + (string.IsNullOrEmpty(title) ? Url?.AbsoluteString ?? "(empty)" : title);
			if (info != null && !string.IsNullOrEmpty(info[1])) line += " misspelled: " + info[1];
			return IsLoading ? line + " (loading)" : line;
		}
	}
}
