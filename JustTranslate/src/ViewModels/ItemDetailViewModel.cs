/*
 * Wraps an optional Item for a detail view, plus a quantity that starts at 1 and changes through
 * SetField.
 */
using JustTranslate.Models;
using Smart.Core;

namespace JustTranslate.ViewModels
{
    public class ItemDetailViewModel : BaseViewModel
    {
        public Item Item { get; set; }
        int quantity = 1;

        /// <summary>
        /// With no argument, item defaults to null, so Item may be null.
        /// </summary>
        public ItemDetailViewModel(Item item = null)
        {
            Item = item;
        }

        public int Quantity
        {
            get { return quantity; }
            set { SetField(ref quantity, value); }
        }
    }
}
