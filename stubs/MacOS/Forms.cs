// Stand-in for Xamarin.Forms.Platform.MacOS: Forms.Init and the platform services Xamarin.Forms needs (main-thread
// dispatch, timers, ticker, assemblies, named sizes, streams, Device.OpenUri), the device info and system styles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Stubs.MacOS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.MacOS;

namespace Xamarin.Forms
{
	/// <summary>As in Xamarin.Forms.Platform.MacOS, Forms sits in the namespace Xamarin.Forms.</summary>
	public static class Forms
	{
		static bool logging;
		public static bool IsInitialized { get; private set; }

		static readonly object alertSubscriber = new object();

		public static void Init()
		{
			MainLoop.EnsureStarted();
			// The user's language; English where the environment names none.
			if (System.Globalization.CultureInfo.CurrentUICulture.Name == "")
				System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture =
					System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
			Device.PlatformServices = new MacPlatformServices();
			Device.Info = new MacDeviceInfo();
			Device.SetIdiom(TargetIdiom.Desktop);
			DependencyService.Register<ISystemResourcesProvider, MacResourcesProvider>();
			DependencyService.Register<IDeserializer, MacDeserializer>();
			if (!logging)
			{
				logging = true;
				Log.Listeners.Add(new DelegateLogListener((c, m) => Console.Error.WriteLine($"[forms] {c}: {m}")));
				// Alerts (NSAlert): reported on the host log and answered with their cancel button.
				MessagingCenter.Subscribe<Page, AlertArguments>(alertSubscriber, Page.AlertSignalName, (page, alert) =>
				{
					Host.Log($"[alert] {Host.Quote(alert.Title)} {Host.Quote(alert.Message)} [{alert.Cancel ?? alert.Accept}]");
					// With no cancel button, the alert counts as accepted (true); with one, the
					// answer is false. On the real platform, the answer waits for the user's
					// click.
					alert.SetResult(alert.Cancel == null);
				});
			}
			Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
			IsInitialized = true;
		}
	}
}

namespace Xamarin.Forms.Platform.MacOS
{
	sealed class MacDeviceInfo : DeviceInfo
	{
		public MacDeviceInfo() { CurrentOrientation = DeviceOrientation.Landscape; }
		/// <summary>
		/// The screen is fixed at 1024 by 768 with a scaling factor of 1. Xamarin.Forms on macOS
		/// instead reads the main screen's frame and backing scale.
		/// </summary>
		public override Size PixelScreenSize => new Size(1024, 768);
		public override Size ScaledScreenSize => PixelScreenSize;
		public override double ScalingFactor => 1;
	}

	sealed class MacResourcesProvider : ISystemResourcesProvider
	{
		static Style LabelStyle(double size, FontAttributes attributes = FontAttributes.None) => new Style(typeof(Label))
		{
			Setters = { new Setter { Property = Label.FontSizeProperty, Value = size }, new Setter { Property = Label.FontAttributesProperty, Value = attributes } },
		};

		public IResourceDictionary GetSystemResources() => new ResourceDictionary
		{
			[Device.Styles.TitleStyleKey] = LabelStyle(22, FontAttributes.Bold),
			[Device.Styles.SubtitleStyleKey] = LabelStyle(15),
			[Device.Styles.BodyStyleKey] = LabelStyle(13),
			[Device.Styles.CaptionStyleKey] = LabelStyle(10),
			[Device.Styles.ListItemTextStyleKey] = LabelStyle(13),
			[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(11),
		};
	}

	/// <summary>Application.Properties, kept in $HOME/.config/JustTranslate/properties.json.</summary>
	sealed class MacDeserializer : IDeserializer
	{
		static string File => Path.Combine(NSUserDefaults.ConfigFolder, "properties.json");

		public Task<IDictionary<string, object>> DeserializePropertiesAsync()
		{
			IDictionary<string, object> result = new Dictionary<string, object>();
			// Properties are kept as JSON, whereas Xamarin.Forms serializes them into isolated
			// storage. Numbers come back as long or double, so an int saved as 5 reads back as
			// long 5. Arrays and objects come back as their JSON text.
			if (System.IO.File.Exists(File))
				foreach (var p in JsonDocument.Parse(System.IO.File.ReadAllText(File)).RootElement.EnumerateObject())
					result[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()
						: p.Value.ValueKind == JsonValueKind.Number ? (p.Value.TryGetInt64(out var l) ? l : (object)p.Value.GetDouble())
						: p.Value.ValueKind == JsonValueKind.True ? true : p.Value.ValueKind == JsonValueKind.False ? (object)false : p.Value.ToString();
			return Task.FromResult(result);
		}

		public Task SerializePropertiesAsync(IDictionary<string, object> properties)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(File));
			System.IO.File.WriteAllText(File, JsonSerializer.Serialize(properties));
			return Task.CompletedTask;
		}
	}

	sealed class MacTicker : Ticker
	{
		Timer timer;
		protected override void EnableTimer() => timer = new Timer(_ => MainLoop.Post(() => SendSignals()), null, 16, 16);
		protected override void DisableTimer() { timer?.Dispose(); timer = null; }
	}

	sealed class MacPlatformServices : IPlatformServices
	{
		static readonly HttpClient http = new HttpClient();
		static bool loaded;

		public bool IsInvokeRequired => !MainLoop.IsMainThread;
		public string RuntimePlatform => Device.macOS;
		public OSAppTheme RequestedTheme => NSUserDefaults.StandardUserDefaults.StringForKey("AppleInterfaceStyle") == "Dark" ? OSAppTheme.Dark : OSAppTheme.Light;
		public void BeginInvokeOnMainThread(Action action) => MainLoop.Post(action);
		public Ticker CreateTicker() => new MacTicker();
		public void StartTimer(TimeSpan interval, Func<bool> callback) => MainLoop.StartTimer(interval, callback);
		/// <summary>
		/// Only logs the address, whereas Xamarin.Forms on macOS opens it with the system's default
		/// handler.
		/// </summary>
		public void OpenUriAction(Uri uri) => Host.Log("[open-uri] " + uri.OriginalString);
		public void QuitApplication() => NSApplication.SharedApplication.Terminate(null);
		public Color GetNamedColor(string name) => Color.Default;
		public string GetHash(string input) => GetMD5Hash(input);
		public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
		public IIsolatedStorageFile GetUserStoreForApplication() => new UserStore();

		/// <summary>The loaded assemblies, after loading every .dll of the app's folder once (the renderers'
		/// and [assembly: Dependency] attributes must all be seen by the first scan).</summary>
		public Assembly[] GetAssemblies()
		{
			if (!loaded)
			{
				loaded = true;
				var have = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
				foreach (var dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
				{
					try
					{
						var name = AssemblyName.GetAssemblyName(dll);
						if (have.Add(name.Name))
							Assembly.Load(name);
					}
					catch (Exception) { }
				}
			}
			return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
		}

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 9;
				case NamedSize.Small: return 11;
				case NamedSize.Medium: return 15;
				case NamedSize.Large: return 19;
				case NamedSize.Header: return 17;
				case NamedSize.Title: return 22;
				case NamedSize.Subtitle: return 15;
				case NamedSize.Caption: return 10;
				default: return 13;
			}
		}

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
			return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
		}

		/// <summary>A rough text size (7 by 17 a character), as nothing is drawn.</summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			double w = 40, h = 20;
			switch (view)
			{
				case Label l: w = (l.FormattedText?.ToString() ?? l.Text ?? "").Length * 7; h = 17; break;
				case Button b: w = (b.Text ?? "").Length * 7 + 24; h = 24; break;
				case Editor _: w = 200; h = 60; break;
				case InputView _: case Picker _: w = 120; h = 22; break;
			}
			if (view is Label && w > widthConstraint && widthConstraint > 0)
			{
				// An over-wide label is wrapped into whole lines, while real renderers measure
				// native text. For example, 70 characters give w 490; at a width constraint of
				// 200, h becomes 17 × ceil(2.45) = 51 and w becomes 200.
				h *= Math.Ceiling(w / widthConstraint);
				w = widthConstraint;
			}
			var size = new Size(Math.Min(w, widthConstraint), Math.Min(h, heightConstraint));
			return new SizeRequest(size, size);
		}

		/// <summary>The application's store: $HOME/.config/JustTranslate/IsolatedStorage.</summary>
		sealed class UserStore : IIsolatedStorageFile
		{
			static string Full(string path) => Path.Combine(NSUserDefaults.ConfigFolder, "IsolatedStorage", path);
			public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
			public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
			public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
			public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
			public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
				return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
			}
		}
	}
}
