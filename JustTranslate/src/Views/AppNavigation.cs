using GUI.Controls;
using JustTranslate.ViewModels;
using Smart.Core;
using Smart.Forms;

namespace JustTranslate.Views
{
    /// <summary>The shell's detail: a navigation page whose root is the workbench.</summary>
    public class AppNavigation : AppNavigationPage, IBasePage<AppNavigationPageModel>
    {
        public AppNavigation() : base(PageCache.GetPageFromCache<WorkBenchPageModel>(null))
        {
        }
    }
}
