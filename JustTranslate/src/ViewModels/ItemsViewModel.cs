/*
 * A view model with no members beyond BaseViewModel's.
 */
using Smart.Core;

namespace JustTranslate.ViewModels
{
    public class ItemsViewModel : BaseViewModel
    {
        public ItemsViewModel() : base()
        {
        }
    }
}
