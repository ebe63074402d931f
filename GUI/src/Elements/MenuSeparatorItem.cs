/*
 * Adds nothing to MenuItem; only its type sets it apart.
 */
using Xamarin.Forms;

namespace GUI.Elements
{
    public class MenuSeparatorItem : MenuItem
    {
        public MenuSeparatorItem()
        {
        }
    }
}
