/*
 * Pairs a menu entry's display title with its kind, Browse or About.
 */
namespace JustTranslate.Models
{
    public enum MenuItemType
    {
        Browse,
        About
    }

    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }

        public string Title { get; set; }
    }
}
