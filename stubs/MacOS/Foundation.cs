// Stand-in for macOS: the members of Apple's Foundation, ObjCRuntime and CoreGraphics (Xamarin.Mac) that the
// program calls. Objective-C messages are plain method calls found by their [Export]/[Action] selector.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using ObjCRuntime;
using Stubs.MacOS;

namespace ObjCRuntime
{
	public class Selector
	{
		public Selector(string name) { Name = name; }
		public string Name { get; }
		public override string ToString() => Name;
		public override bool Equals(object obj) => obj is Selector s && s.Name == Name;
		public override int GetHashCode() => Name?.GetHashCode() ?? 0;
	}

	/// <summary>Sends a message: calls the method of the target's class exported under a selector.</summary>
	public static class Messaging
	{
		public static MethodInfo FindMethod(Type type, string selector)
		{
			for (var t = type; t != null; t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					if (m.GetCustomAttributes<Foundation.ExportAttribute>(false).Any(a => a.Selector == selector))
						return m;
			return null;
		}

		/// <summary>
		/// Reflection stands in for objc_msgSend. Arguments are copied by position; missing ones
		/// stay null and extras are dropped. A null target or an unknown selector gives false,
		/// where Objective-C raises an unrecognized-selector exception for the latter. An exception
		/// thrown by the method is rethrown unwrapped.
		/// </summary>
		public static bool TrySend(object target, string selector, out object result, params object[] args)
		{
			result = null;
			var m = target == null ? null : FindMethod(target.GetType(), selector);
			if (m == null)
				return false;
			var ps = m.GetParameters();
			var call = new object[ps.Length];
			for (int i = 0; i < ps.Length && i < args.Length; i++)
				call[i] = args[i];
			try { result = m.Invoke(target, call); }
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
			}
			return true;
		}
	}
}

namespace CoreGraphics
{
	public struct CGPoint
	{
		public CGPoint(double x, double y) { X = x; Y = y; }
		public double X { get; set; }
		public double Y { get; set; }
	}

	public struct CGSize
	{
		public CGSize(double width, double height) { Width = width; Height = height; }
		public double Width { get; set; }
		public double Height { get; set; }
		public override string ToString() => $"{Width}x{Height}";
	}

	public struct CGRect
	{
		public CGRect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
		public CGRect(CGPoint location, CGSize size) : this(location.X, location.Y, size.Width, size.Height) { }
		public static readonly CGRect Empty = new CGRect();
		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public CGPoint Location => new CGPoint(X, Y);
		public CGSize Size => new CGSize(Width, Height);
		public override string ToString() => $"{{{X}, {Y}, {Width}, {Height}}}";
	}
}

namespace Foundation
{
	[AttributeUsage(AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public RegisterAttribute() { }
		public RegisterAttribute(string name) { Name = name; }
		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor, AllowMultiple = true)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute() { }
		public ExportAttribute(string selector) { Selector = selector; }
		public string Selector { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public class ActionAttribute : ExportAttribute
	{
		public ActionAttribute() { }
		public ActionAttribute(string selector) : base(selector) { }
	}

	public class NSObject : IDisposable
	{
		public void InvokeOnMainThread(Action action) => MainLoop.Invoke(() => { action(); return 0; });
		public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
		/// <summary>
		/// Only methods marked [Export] or [Action] in the managed class hierarchy count. Selectors
		/// that a native NSObject inherits therefore answer false here, unlike in Objective-C.
		/// </summary>
		public bool RespondsToSelector(Selector selector) => selector != null && Messaging.FindMethod(GetType(), selector.Name) != null;
		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
		/// <summary>
		/// Empty because there is no native object to release, unlike Xamarin.Mac, whose Dispose
		/// releases the Objective-C handle.
		/// </summary>
		protected virtual void Dispose(bool disposing) { }
	}

	public class NSString : NSObject
	{
		readonly string value;
		public NSString(string str) { value = str ?? ""; }
		public nint Length => value.Length;
		public static implicit operator string(NSString str) => str?.value;
		public static explicit operator NSString(string str) => str == null ? null : new NSString(str);
		public override string ToString() => value;
		public override bool Equals(object obj) => obj is NSString s && s.value == value;
		public override int GetHashCode() => value.GetHashCode();
	}

	public class NSNotification : NSObject
	{
		public string Name { get; private set; }
		public NSObject Object { get; private set; }
		public static NSNotification FromName(string name, NSObject obj = null) => new NSNotification { Name = name, Object = obj };
	}

	public class NSError : NSObject
	{
		public NSError(NSString domain, nint code, string description = null) { Domain = domain; Code = code; LocalizedDescription = description ?? $"{domain} error {code}"; }
		public string Domain { get; }
		public nint Code { get; }
		public string LocalizedDescription { get; }
		public override string ToString() => LocalizedDescription;
	}

	public class NSUrl : NSObject
	{
		readonly Uri uri;
		public NSUrl(string urlString)
		{
			AbsoluteString = urlString;
			Uri.TryCreate(urlString, UriKind.Absolute, out uri);
		}

		public static NSUrl FromFilename(string path)
		{
			var full = System.IO.Path.GetFullPath(path);
			var s = new Uri(full).AbsoluteUri;
			return new NSUrl(Directory.Exists(full) && !s.EndsWith("/") ? s + "/" : s);
		}

		public string AbsoluteString { get; }
		public bool IsFileUrl => uri != null && uri.IsFile;
		public string Path
		{
			get
			{
				if (uri == null)
					return AbsoluteString;
				var p = uri.IsFile ? uri.LocalPath : Uri.UnescapeDataString(uri.AbsolutePath);
				return p.Length > 1 ? p.TrimEnd('/') : p;
			}
		}
		public string LastPathComponent => System.IO.Path.GetFileName(Path);
		public string PathExtension => System.IO.Path.GetExtension(Path).TrimStart('.');
		public override string ToString() => AbsoluteString;
		public override bool Equals(object obj) => obj is NSUrl u && u.AbsoluteString == AbsoluteString;
		public override int GetHashCode() => AbsoluteString?.GetHashCode() ?? 0;
	}

	public class NSUrlRequest : NSObject
	{
		public NSUrlRequest(NSUrl url) { Url = url; }
		public NSUrl Url { get; }
	}

	/// <summary>User settings, kept in $HOME/.config/JustTranslate/defaults.json (written at each change).</summary>
	public class NSUserDefaults : NSObject
	{
		static NSUserDefaults standard;
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		readonly string file;

		NSUserDefaults(string file)
		{
			this.file = file;
			if (!File.Exists(file))
				return;
			try
			{
				foreach (var p in JsonDocument.Parse(File.ReadAllText(file)).RootElement.EnumerateObject())
					values[p.Name] = p.Value.ValueKind switch
					{
						JsonValueKind.True => true,
						JsonValueKind.False => false,
						JsonValueKind.Number => p.Value.TryGetInt64(out var l) ? l : (object)p.Value.GetDouble(),
						_ => p.Value.ToString(),
					};
			}
			catch (Exception e) { Console.Error.WriteLine("[defaults] unreadable " + file + ": " + e.Message); }
		}

		internal static string ConfigFolder => System.IO.Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "JustTranslate");

		/// <summary>The defaults of the current $HOME (read again when HOME changes).</summary>
		public static NSUserDefaults StandardUserDefaults
		{
			get
			{
				var f = System.IO.Path.Combine(ConfigFolder, "defaults.json");
				if (standard == null || standard.file != f)
					standard = new NSUserDefaults(f);
				return standard;
			}
		}

		object Get(string key) { lock (values) return key != null && values.TryGetValue(key, out var v) ? v : null; }

		void Set(string key, object value)
		{
			lock (values)
			{
				if (value == null) values.Remove(key); else values[key] = value;
				Synchronize();
			}
		}

		public string StringForKey(string defaultName) => Get(defaultName) is object v ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : null;
		public bool BoolForKey(string defaultName) => Get(defaultName) switch { bool b => b, long l => l != 0, double d => d != 0, string s => s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("yes", StringComparison.OrdinalIgnoreCase), _ => false };
		public nint IntForKey(string defaultName) => (nint)DoubleForKey(defaultName);
		public double DoubleForKey(string defaultName) => Get(defaultName) switch { bool b => b ? 1 : 0, long l => l, double d => d, string s => double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0, _ => 0 };
		public void SetString(string value, string defaultName) => Set(defaultName, value);
		public void SetBool(bool value, string defaultName) => Set(defaultName, value);
		public void SetInt(nint value, string defaultName) => Set(defaultName, (long)value);
		public void SetDouble(double value, string defaultName) => Set(defaultName, value);
		public void RemoveObject(string defaultName) => Set(defaultName, null);

		public bool Synchronize()
		{
			lock (values)
			{
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
				File.WriteAllText(file, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
			}
			return true;
		}
	}

	/// <summary>Distributed notifications: the host's `appearance` command posts AppleInterfaceThemeChangedNotification.</summary>
	public class NSDistributedNotificationCenter : NSObject
	{
		static readonly NSDistributedNotificationCenter center = new NSDistributedNotificationCenter();
		readonly List<(NSObject observer, Selector selector, string name)> observers = new List<(NSObject, Selector, string)>();

		public static NSDistributedNotificationCenter GetDefaultCenter() => center;
		public void AddObserver(NSObject observer, Selector aSelector, string aName, NSObject anObject) { lock (observers) observers.Add((observer, aSelector, aName)); }
		public void RemoveObserver(NSObject observer) { lock (observers) observers.RemoveAll(o => o.observer == observer); }

		/// <summary>Calls every observer of that name (or of all names) through its selector, on the main thread.</summary>
		public void PostNotificationName(string aName, string anObject = null)
		{
			(NSObject observer, Selector selector, string name)[] list;
			lock (observers) list = observers.Where(o => o.name == null || o.name == aName).ToArray();
			var note = NSNotification.FromName(aName, anObject == null ? null : new NSString(anObject));
			// Each matching observer is called in turn through MainLoop.Invoke. The notification's
			// Object is the string wrapped in an NSString, rather than a notification delivered
			// across processes as on macOS.
			foreach (var o in list)
				MainLoop.Invoke(() => Messaging.TrySend(o.observer, o.selector.Name, out _, note));
		}
	}
}
