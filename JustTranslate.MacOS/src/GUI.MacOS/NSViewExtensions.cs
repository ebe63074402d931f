using AppKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace GUI.MacOS
{
    public static class NSViewExtensions
    {
        /// <summary>
        /// The Forms element whose native view holds the responder; the application's page when the responder
        /// is the window itself or lies outside any element.
        /// </summary>
        public static VisualElement FindVisualElement(NSResponder responder)
        {
            for (var view = responder as NSView; view != null; view = view.Superview)
                if (view is IVisualElementRenderer renderer && renderer.Element != null)
                    return renderer.Element;
            return Application.Current?.MainPage;
        }

        public static bool IsFullScreenMode(this NSWindow window) => (window.StyleMask & NSWindowStyle.FullScreenWindow) != 0;

        /// <summary>The item with that identifier in the menu or any of its submenus.</summary>
        public static NSMenuItem FindItemByIdentifier(this NSMenu menu, string identifier)
        {
            for (nint i = 0; i < menu.Count; i++)
            {
                var item = menu.ItemAt(i);
                if (item.Identifier == identifier)
                    return item;
                var found = item.HasSubmenu ? item.Submenu.FindItemByIdentifier(identifier) : null;
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
