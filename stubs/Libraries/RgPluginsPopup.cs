// Stand-in for Rg.Plugins.Popup (NuGet package, not served here; the macOS host stand-in is in stubs/MacOS):
// popup pages and the stack of open popups. The host (stubs/MacOS) shows, clicks and renders the top popup.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
	public static class Popup
	{
		public static bool IsInitialized { get; private set; }
		/// <summary>
		/// Init here only sets IsInitialized, while the library's Init also prepares its platform
		/// side.
		/// </summary>
		public static void Init() => IsInitialized = true;
	}
}

namespace Rg.Plugins.Popup.Pages
{
	public class PopupPage : ContentPage
	{
		public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty = BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);
		public static readonly BindableProperty IsAnimationEnabledProperty = BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(PopupPage), true);
		public static readonly BindableProperty HasSystemPaddingProperty = BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);
		public static readonly BindableProperty BackgroundInputTransparentProperty = BindableProperty.Create(nameof(BackgroundInputTransparent), typeof(bool), typeof(PopupPage), false);

		public event EventHandler BackgroundClicked;

		public bool CloseWhenBackgroundIsClicked { get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty); set => SetValue(CloseWhenBackgroundIsClickedProperty, value); }
		public bool IsAnimationEnabled { get => (bool)GetValue(IsAnimationEnabledProperty); set => SetValue(IsAnimationEnabledProperty, value); }
		public bool HasSystemPadding { get => (bool)GetValue(HasSystemPaddingProperty); set => SetValue(HasSystemPaddingProperty, value); }
		public bool BackgroundInputTransparent { get => (bool)GetValue(BackgroundInputTransparentProperty); set => SetValue(BackgroundInputTransparentProperty, value); }

		/// <summary>True closes the popup.</summary>
		protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

		protected override bool OnBackButtonPressed() => false;

		/// <summary>A click beside the popup.</summary>
		public async Task SendBackgroundClick()
		{
			BackgroundClicked?.Invoke(this, EventArgs.Empty);
			if (OnBackgroundClicked() && PopupNavigation.Instance.PopupStack.Contains(this))
				await PopupNavigation.Instance.RemovePageAsync(this);
		}
	}
}

namespace Rg.Plugins.Popup.Events
{
	public class PopupNavigationEventArgs : EventArgs
	{
		public PopupNavigationEventArgs(PopupPage page, bool isAnimated) { Page = page; IsAnimated = isAnimated; }
		public PopupPage Page { get; }
		public bool IsAnimated { get; }
	}
}

namespace Rg.Plugins.Popup.Contracts
{
	public interface IPopupNavigation
	{
		event EventHandler<PopupNavigationEventArgs> Pushing;
		event EventHandler<PopupNavigationEventArgs> Pushed;
		event EventHandler<PopupNavigationEventArgs> Popping;
		event EventHandler<PopupNavigationEventArgs> Popped;
		IReadOnlyList<PopupPage> PopupStack { get; }
		Task PushAsync(PopupPage page, bool animate = true);
		Task PopAsync(bool animate = true);
		Task PopAllAsync(bool animate = true);
		Task RemovePageAsync(PopupPage page, bool animate = true);
	}
}

namespace Rg.Plugins.Popup.Services
{
	/// <summary>The open popups, the last one on top. A pushed page's Parent is the application (resources and
	/// styles apply); it gets Appearing when pushed and Disappearing when removed.</summary>
	public class PopupNavigation : IPopupNavigation
	{
		readonly List<PopupPage> stack = new List<PopupPage>();

		public static IPopupNavigation Instance { get; } = new PopupNavigation();

		public event EventHandler<PopupNavigationEventArgs> Pushing;
		public event EventHandler<PopupNavigationEventArgs> Pushed;
		public event EventHandler<PopupNavigationEventArgs> Popping;
		public event EventHandler<PopupNavigationEventArgs> Popped;

		public IReadOnlyList<PopupPage> PopupStack => stack.AsReadOnly();

		/// <summary>
		/// Pushing completes synchronously here: no animation runs and animate only reaches the
		/// event arguments, while the library awaits the platform's animation before raising
		/// Pushed; RemovePageAsync below does the same for removal.
		/// </summary>
		public Task PushAsync(PopupPage page, bool animate = true)
		{
			if (stack.Contains(page))
				throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
			Pushing?.Invoke(this, new PopupNavigationEventArgs(page, animate));
			stack.Add(page);
			page.Parent = Application.Current;
			page.SendAppearing();
			Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
			return Task.CompletedTask;
		}

		public Task PopAsync(bool animate = true)
		{
			if (stack.Count == 0)
				throw new IndexOutOfRangeException("No Page in PopupStack");
			return RemovePageAsync(stack[stack.Count - 1], animate);
		}

		public async Task PopAllAsync(bool animate = true)
		{
			if (stack.Count == 0)
				throw new IndexOutOfRangeException("No Page in PopupStack");
			while (stack.Count > 0)
				await RemovePageAsync(stack[stack.Count - 1], animate);
		}

		public Task RemovePageAsync(PopupPage page, bool animate = true)
		{
			if (page == null)
				throw new ArgumentNullException(nameof(page));
			if (!stack.Contains(page))
				throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
			Popping?.Invoke(this, new PopupNavigationEventArgs(page, animate));
			stack.Remove(page);
			page.SendDisappearing();
			page.Parent = null;
			Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
			return Task.CompletedTask;
		}
	}
}

namespace Rg.Plugins.Popup.Extensions
{
	public static class NavigationExtensions
	{
		public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);
		public static Task PopPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAsync(animate);
		public static Task PopAllPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.Instance.PopAllAsync(animate);
		public static Task RemovePopupPageAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.Instance.RemovePageAsync(page, animate);
	}
}
