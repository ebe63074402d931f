// WebKit stand-in on headless Chromium: configuration, user scripts, script messages and delegates of Apple's
// WebKit with the members the macOS web-view renderer calls. WKWebView (WKWebView.cs) hands them on to a
// page of the shared headless Chromium.
using System;
using System.Collections.Generic;
using Foundation;

namespace WebKit
{
	public delegate void WKJavascriptEvaluationResult(NSObject result, NSError error);

	public enum WKUserScriptInjectionTime { AtDocumentStart, AtDocumentEnd }

	public class WKNavigation : NSObject { }

	public class WKPreferences : NSObject
	{
		public bool JavaScriptEnabled { get; set; } = true;
	}

	public class WKWebViewConfiguration : NSObject
	{
		public WKUserContentController UserContentController { get; set; } = new WKUserContentController();
		public WKPreferences Preferences { get; set; } = new WKPreferences();
	}

	public class WKUserScript : NSObject
	{
		public WKUserScript(NSString source, WKUserScriptInjectionTime injectionTime, bool isForMainFrameOnly)
		{
			Source = source;
			InjectionTime = injectionTime;
			IsForMainFrameOnly = isForMainFrameOnly;
		}

		public NSString Source { get; }
		public WKUserScriptInjectionTime InjectionTime { get; }
		public bool IsForMainFrameOnly { get; }

		// The script as added to every new document: run at once, or when the document is parsed (DOMContentLoaded).
		internal string PageSource()
		{
			string src = Source?.ToString() ?? "";
			if (IsForMainFrameOnly || InjectionTime == WKUserScriptInjectionTime.AtDocumentEnd)
				src = (IsForMainFrameOnly ? "if(window===window.top)" : "") + "(0,eval)(" + System.Text.Json.JsonSerializer.Serialize(src) + ");";
			return InjectionTime == WKUserScriptInjectionTime.AtDocumentEnd
				? "document.addEventListener('DOMContentLoaded',function(){" + src + "},{once:true});" : src;
		}
	}

	public class WKUserContentController : NSObject
	{
		readonly object gate = new object();
		readonly Dictionary<string, IWKScriptMessageHandler> handlers = new Dictionary<string, IWKScriptMessageHandler>();
		readonly List<WKUserScript> scripts = new List<WKUserScript>();
		int version;

		public WKUserScript[] UserScripts { get { lock (gate) return scripts.ToArray(); } }

		// A second handler under the same name replaces the first (WebKit would throw).
		public void AddScriptMessageHandler(IWKScriptMessageHandler scriptMessageHandler, string name) { lock (gate) { handlers[name] = scriptMessageHandler; version++; } }

		public void RemoveScriptMessageHandler(string name) { lock (gate) { handlers.Remove(name); version++; } }

		public void AddUserScript(WKUserScript userScript) { lock (gate) { scripts.Add(userScript); version++; } }

		public void RemoveAllUserScripts() { lock (gate) { scripts.Clear(); version++; } }

		internal int Snapshot(out string[] names, out WKUserScript[] userScripts)
		{
			lock (gate)
			{
				names = new List<string>(handlers.Keys).ToArray();
				userScripts = scripts.ToArray();
				return version;
			}
		}

		internal IWKScriptMessageHandler Find(string name)
		{
			lock (gate) return name != null && handlers.TryGetValue(name, out var h) ? h : null;
		}
	}

	public class WKScriptMessage : NSObject
	{
		public WKScriptMessage(string name, NSObject body, WKWebView webView)
		{
			Name = name;
			Body = body;
			WebView = webView;
		}

		public string Name { get; }
		public NSObject Body { get; }
		public WKWebView WebView { get; }
	}

	public interface IWKScriptMessageHandler
	{
		void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message);
	}

	public abstract class WKScriptMessageHandler : NSObject, IWKScriptMessageHandler
	{
		public abstract void DidReceiveScriptMessage(WKUserContentController userContentController, WKScriptMessage message);
	}

	public interface IWKNavigationDelegate
	{
		void DidStartProvisionalNavigation(WKWebView webView, WKNavigation navigation);
		void DidFinishNavigation(WKWebView webView, WKNavigation navigation);
		void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error);
	}

	public class WKNavigationDelegate : NSObject, IWKNavigationDelegate
	{
		public virtual void DidStartProvisionalNavigation(WKWebView webView, WKNavigation navigation) { }
		public virtual void DidFinishNavigation(WKWebView webView, WKNavigation navigation) { }
		public virtual void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error) { }
	}

	// Held only: JavaScript dialogs are answered by the stand-in itself (alert/confirm accepted, prompt its default).
	public interface IWKUIDelegate { }

	public class WKUIDelegate : NSObject, IWKUIDelegate { }

	// Thrown by EvaluateJavaScriptAsync when the script throws or the page cannot run it.
	public class WKJavaScriptException : Exception
	{
		public WKJavaScriptException(string message, Exception inner) : base(message, inner) { }
	}
}
