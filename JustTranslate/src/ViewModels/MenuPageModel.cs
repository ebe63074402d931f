/*
 * Adds nothing to BasePageModel; with no access modifier it is internal.
 */
using Smart.Core;

namespace JustTranslate.ViewModels
{
    class MenuPageModel : BasePageModel
    {
        public MenuPageModel()
        {
        }
    }
}
