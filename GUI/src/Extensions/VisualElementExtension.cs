/*
 * Extension methods for visual elements: type checks, a recursive search up the Parent chain for
 * an object implementing a given type, and a recursive input-transparency setter. The typed
 * controller getters all wrap that search. The nearest element implementing a controller interface
 * serves it, starting with the element itself.
 */
using GUI.Interfaces;
using Xamarin.Forms;

namespace GUI.Extensions
{
    public static class VisualElementExtension
    {
        public static bool IsPage(this VisualElement element)
        {
            return element is Page;
        }

        public static bool IsContentPage(this VisualElement element)
        {
            return element is ContentPage;
        }

        public static bool IsNavigationPage(this VisualElement element)
        { 
            return element is NavigationPage;
        }

        public static bool IsMasterDetailPage(this VisualElement element)
        {
            return element is MasterDetailPage;
        }

        public static bool IsView(this VisualElement element)
        {
            return element is View;
        }

        public static bool IsContentView(this VisualElement element)
        {
            return element is ContentView;
        }

        public static bool IsScrollView(this VisualElement element)
        {
            return element is ScrollView;
        }

        public static bool IsLayout(this VisualElement element)
        { 
            return element is Layout;
        }

        /// <summary>
        /// Returns the element if it is a T; otherwise it repeats on the parent. It stops with null
        /// at the root, at a null element, or when the parent is not a VisualElement, because the
        /// cast then yields null. Example: a button inside a page that implements IPrintController
        /// resolves to that page.
        /// </summary>
        public static T GetController<T>(this VisualElement element) where T: class
        {
            var ret = element as T;

            if (ret == null && (element != null) && (element.Parent != null))
            {
                return GetController<T>(element.Parent as VisualElement);
            }
            else
            {
                return ret;
            }
        }

        /// <summary>
        /// Sets the flag on the element and, for a Layout, on every visual descendant reached
        /// through nested layouts; the element must not be null, since it is dereferenced first.
        /// </summary>
        public static void SetInputTransparent(this VisualElement element, bool inputTransparent = true)
        {
            element.InputTransparent = inputTransparent;

            var layout = element as Layout;
            if (layout != null)
            {
                // Children are walked depth first, and non-visual children are skipped.
                foreach(var childElement in layout.Children)
                {
                    var visualChildElement = childElement as VisualElement;
                    if (visualChildElement != null)
                    { 
                        visualChildElement.SetInputTransparent(inputTransparent);
                    }
                }
            }
        }

        /// <summary>
        /// Like the getters below, returns null when no element up the chain implements the
        /// interface.
        /// </summary>
        public static IServiceController GetServiceController(this VisualElement element)
        {
            return element.GetController<IServiceController>();
        }

        public static IAppMenuController GetAppMenuController(this VisualElement element)
        {
            return element.GetController<IAppMenuController>();
        }

        public static IEditMenuController GetEditController(this VisualElement element)
        {
            return element.GetController<IEditMenuController>();
        }

        public static IFileMenuController GetFileController(this VisualElement element)
        {
            return element.GetController<IFileMenuController>();
        }

        public static IViewMenuController GetViewController(this VisualElement element)
        {
            return element.GetController<IViewMenuController>();
        }

        public static IHelpMenuController GetHelpController(this VisualElement element)
        {
            return element.GetController<IHelpMenuController>();
        }

        public static IPrintController GetPrintController(this VisualElement element)
        {
            return element.GetController<IPrintController>();
        }

        public static ISocialMediaController GetSocialMediaController(this VisualElement element)
        {
            return element.GetController<ISocialMediaController>();
        }

        public static IRegisterController GetRegisterController(this VisualElement element)
        {
            return element.GetController<IRegisterController>();
        }
    }
}
