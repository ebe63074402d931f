// Stand-in for Xamarin.Forms.Platform.MacOS: renderers, the platform that gives every element on screen a native
// view (its Superview chain follows the element's Parent chain), and FormsApplicationDelegate. Nothing is drawn.
using System;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Rg.Plugins.Popup.Services;
using Stubs.MacOS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class ExportRendererAttribute : HandlerAttribute
	{
		public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
		public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals) { }
	}
}

namespace Xamarin.Forms.Platform.MacOS
{
	public interface IVisualElementRenderer : IDisposable, IRegisterable
	{
		VisualElement Element { get; }
		NSView NativeView { get; }
		event EventHandler<VisualElementChangedEventArgs> ElementChanged;
		void SetElement(VisualElement element);
	}

	public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
	{
		public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
		public TElement OldElement { get; }
		public TElement NewElement { get; }
	}

	public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
	{
		public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
	}

	public class VisualElementRenderer<TElement> : NSView, IVisualElementRenderer where TElement : VisualElement
	{
		EventHandler<VisualElementChangedEventArgs> elementChanged;

		public TElement Element { get; private set; }
		VisualElement IVisualElementRenderer.Element => Element;
		public NSView NativeView => this;
		public event EventHandler<ElementChangedEventArgs<TElement>> ElementChanged;
		event EventHandler<VisualElementChangedEventArgs> IVisualElementRenderer.ElementChanged { add => elementChanged += value; remove => elementChanged -= value; }

		void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

		public void SetElement(TElement element)
		{
			var old = Element;
			if (old != null)
			{
				old.PropertyChanged -= OnElementPropertyChanged;
				old.FocusChangeRequested -= OnFocusChangeRequested;
			}
			Element = element;
			if (element != null)
			{
				element.PropertyChanged += OnElementPropertyChanged;
				element.FocusChangeRequested += OnFocusChangeRequested;
			}
			OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
		}

		protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
		{
			ElementChanged?.Invoke(this, e);
			elementChanged?.Invoke(this, new VisualElementChangedEventArgs(e.OldElement, e.NewElement));
		}

		protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

		void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
		{
			var window = Window ?? NSApplication.SharedApplication.KeyWindow;
			if (e.Focus)
			{
				window?.MakeFirstResponder(this);
				SetFocused(true);
			}
			else if (window?.FirstResponder is NSView fr && fr.IsDescendantOf(this))
				window.MakeFirstResponder(null);
			e.Result = true;
		}

		void SetFocused(bool focused)
		{
			if (Element != null && Element.IsFocused != focused)
				((IElementController)Element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);
		}

		public override bool BecomeFirstResponder() { SetFocused(true); return true; }
		public override bool ResignFirstResponder() { SetFocused(false); return true; }

		protected override void Dispose(bool disposing)
		{
			if (disposing && Element != null)
			{
				Element.PropertyChanged -= OnElementPropertyChanged;
				Element.FocusChangeRequested -= OnFocusChangeRequested;
				if (Platform.GetRenderer(Element) == this)
					Platform.SetRenderer(Element, null);
			}
			RemoveFromSuperview();
			base.Dispose(disposing);
		}
	}

	public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : NSView
	{
		public TNativeView Control { get; private set; }
		protected bool ManageNativeControlLifetime { get; set; } = true;

		protected void SetNativeControl(TNativeView uiview)
		{
			Control?.RemoveFromSuperview();
			Control = uiview;
			if (uiview != null)
			{
				uiview.Frame = Bounds;
				AddSubview(uiview);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && Control != null && ManageNativeControlLifetime)
			{
				Control.RemoveFromSuperview();
				Control.Dispose();
				Control = null;
			}
			base.Dispose(disposing);
		}
	}

	public class ViewRenderer : ViewRenderer<View, NSView> { }

	/// <summary>The native view of an element without a renderer of its own.</summary>
	public class DefaultRenderer : VisualElementRenderer<VisualElement> { }

	public static class Platform
	{
		public static readonly BindableProperty RendererProperty = BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

		static readonly HashSet<VisualElement> rendered = new HashSet<VisualElement>();
		static List<Page> shownPages = new List<Page>();
		static Application watched;
		static bool scheduled;

		public static IVisualElementRenderer GetRenderer(VisualElement element) => (IVisualElementRenderer)element?.GetValue(RendererProperty);
		public static void SetRenderer(VisualElement element, IVisualElementRenderer value) => element.SetValue(RendererProperty, value);

		/// <summary>The registered renderer of the element's type (Registrar), else a plain one.</summary>
		static readonly PropertyInfo IsPlatformEnabledProperty = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

		public static IVisualElementRenderer CreateRenderer(VisualElement element)
		{
			IVisualElementRenderer renderer = null;
			// A renderer whose construction throws is reported to the host and replaced by a
			// DefaultRenderer here, whereas Xamarin.Forms lets the exception reach the caller.
			try { renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element); }
			catch (Exception e) { Host.ReportException(e); }
			renderer = renderer ?? new DefaultRenderer();
			SetRenderer(element, renderer);
			// As on every platform: an element with a renderer runs its pending platform actions (alerts, …).
			IsPlatformEnabledProperty?.SetValue(element, true);
			renderer.SetElement(element);
			return renderer;
		}

		/// <summary>The element shown by a native view (or its nearest renderer above).</summary>
		internal static VisualElement FindElement(NSResponder responder)
		{
			for (var v = responder is NSWindow w ? w.ContentView : responder as NSView; v != null; v = v.Superview)
				if (v is IVisualElementRenderer r)
					return r.Element;
			return null;
		}

		/// <summary>The children shown on screen: a navigation or tabbed page shows its current page only.</summary>
		internal static IEnumerable<VisualElement> Children(Element e)
		{
			switch (e)
			{
				case FlyoutPage f: return new VisualElement[] { f.Flyout, f.Detail }.Where(p => p != null);
				case NavigationPage n: return n.CurrentPage == null ? Enumerable.Empty<VisualElement>() : new[] { n.CurrentPage };
				case MultiPage<Page> m: return m.CurrentPage == null ? Enumerable.Empty<VisualElement>() : new[] { m.CurrentPage };
				// A ListView gets no child views in this stub, so its cells never get renderers,
				// unlike Xamarin.Forms, whose ListView renderer shows its cells in a native table.
				case ListView _: return Enumerable.Empty<VisualElement>();
				default: return ((IElementController)e).LogicalChildren.OfType<VisualElement>().ToList();
			}
		}

		internal static void ScheduleSync()
		{
			if (scheduled)
				return;
			scheduled = true;
			MainLoop.Post(() => { scheduled = false; Sync(); });
		}

		static NSWindow HostWindow()
		{
			var app = NSApplication.SharedApplication;
			if (app.KeyWindow != null || app.MainWindow != null)
				return app.KeyWindow ?? app.MainWindow;
			if (app.Delegate != null)
				return null;
			// With no key or main window and no application delegate, the stub opens a 1024×768
			// window of its own so that pages still get a host view.
			var window = new NSWindow(new CGRect(0, 0, 1024, 768), NSWindowStyle.Titled, NSBackingStore.Buffered, false);
			window.MakeKeyAndOrderFront(app);
			return window;
		}

		/// <summary>Brings the native views in line with the application's page and the open popups, lays the pages
		/// out on the window, disposes the renderers of elements that left, and sends Appearing/Disappearing.</summary>
		public static void Sync(bool appearing = true)
		{
			var app = Application.Current;
			if (app == null || Host.Terminating || (NSApplication.SharedApplication.Delegate is FormsApplicationDelegate d && !d.Launched))
				return;
			if (watched == null)
			{
				PopupNavigation.Instance.Pushed += (s, e) => ScheduleSync();
				PopupNavigation.Instance.Popped += (s, e) => ScheduleSync();
			}
			if (watched != app)
			{
				watched = app;
				app.DescendantAdded += (s, e) => ScheduleSync();
				app.DescendantRemoved += (s, e) => ScheduleSync();
			}
			var window = HostWindow();
			if (window == null)
				return;
			var roots = new List<Page>();
			if (app.MainPage != null)
				roots.Add(app.MainPage);
			roots.AddRange(PopupNavigation.Instance.PopupStack);
			var seen = new HashSet<VisualElement>();
			var pages = new List<Page>();
			var size = window.ContentView.Frame;
			foreach (var root in roots)
			{
				Attach(root, window.ContentView, seen, pages);
				try { root.Layout(new Rectangle(0, 0, size.Width, size.Height)); }
				catch (Exception e) { Console.Error.WriteLine("[host] layout: " + e); }
			}
			foreach (var v in window.ContentView.Subviews)
				if (v is IVisualElementRenderer r && !roots.Contains(r.Element))
					v.RemoveFromSuperview();
			foreach (var e in rendered.Where(x => !seen.Contains(x)).ToList())
			{
				if (!InApplication(e))
				{
					rendered.Remove(e);
					GetRenderer(e)?.Dispose();
				}
			}
			if (window.InitialFirstResponder?.Window != window && app.MainPage != null)
				window.InitialFirstResponder = GetRenderer(app.MainPage)?.NativeView;
			if (window.FirstResponder == window)
				window.MakeFirstResponder(null);
			if (!appearing)
				return;
			foreach (var p in shownPages.Where(p => !pages.Contains(p)))
				p.SendDisappearing();
			shownPages = pages;
			foreach (var p in pages)
				p.SendAppearing();
		}

		static bool InApplication(Element e)
		{
			var popups = PopupNavigation.Instance.PopupStack;
			for (; e != null; e = e.Parent)
				if (e is Application || (e is Page p && popups.Contains(p)))
					return true;
			return false;
		}

		static void Attach(VisualElement e, NSView parent, HashSet<VisualElement> seen, List<Page> pages)
		{
			var renderer = GetRenderer(e) ?? CreateRenderer(e);
			var view = renderer.NativeView;
			if (view.Superview != parent)
				parent.AddSubview(view);
			seen.Add(e);
			rendered.Add(e);
			if (e is Page page)
				pages.Add(page);
			var children = Children(e).ToList();
			foreach (var c in children)
				Attach(c, view, seen, pages);
			foreach (var v in view.Subviews)
				if (v is IVisualElementRenderer r && !children.Contains(r.Element))
					v.RemoveFromSuperview();
		}
	}

	public abstract class FormsApplicationDelegate : NSApplicationDelegate
	{
		Application application;
		bool asleep;
		internal bool Launched;

		public abstract NSWindow MainWindow { get; }

		public void LoadApplication(Application application)
		{
			this.application = application ?? throw new ArgumentNullException(nameof(application));
			Application.SetCurrentApplication(application);
			application.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == nameof(Application.MainPage))
					Platform.ScheduleSync();
			};
		}

		/// <summary>Shows the application's page in MainWindow and starts it; Appearing follows from the main loop.</summary>
		public override void DidFinishLaunching(NSNotification notification)
		{
			if (MainWindow == null)
				throw new InvalidOperationException("Please provide a main window in your app");
			if (application == null)
				throw new InvalidOperationException("You MUST invoke LoadApplication () before calling base.FinishedLaunching ()");
			MainWindow.MakeKeyAndOrderFront(NSApplication.SharedApplication);
			Launched = true;
			// Xamarin.Forms sets MainWindow's ContentViewController to the main page's view
			// controller at this point; this stub instead attaches renderers under the host
			// window's ContentView with Sync(false), which sends no Appearing, and the Sync
			// scheduled after SendStart sends Appearing from the main loop.
			Platform.Sync(false);
			application.SendStart();
			Platform.ScheduleSync();
		}

		public override void DidBecomeActive(NSNotification notification)
		{
			if (asleep)
			{
				asleep = false;
				application?.SendResume();
			}
		}

		public override void DidResignActive(NSNotification notification)
		{
			if (!asleep)
			{
				asleep = true;
				application?.SendSleep();
			}
		}

		/// <summary>Quitting puts the application to sleep (OnSleep saves its state).</summary>
		public override void WillTerminate(NSNotification notification) => DidResignActive(notification);
	}
}
