/*
 * Chooses the separator or the ordinary item template for menu list entries by their IsSeparator
 * flag.
 */
namespace GUI.Elements
{
    using Xamarin.Forms;

    internal class MenuItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MenuItemTemplate { get; set; }

        public DataTemplate SeparatorTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var menuItem = item as MenuItem;
            if (menuItem != null)
            {
                if (menuItem.IsSeparator)
                {
                    return SeparatorTemplate;
                }
                else
                {
                    return MenuItemTemplate;
                }
            }

            // Items that are not a MenuItem get no template.
            return null;
        }
    }
}
