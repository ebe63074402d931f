using Smart.Core;
using Smart.Forms;

namespace JustTranslate.ViewModels
{
    /// <summary>The model of the shell's navigation page: it passes visibility changes on to the workbench.</summary>
    public class AppNavigationPageModel : BasePageModel
    {
        WorkBenchPageModel WorkBench => this.GetPageModel<WorkBenchPageModel>();

        public override void OnAppearing() => WorkBench.OnAppearing();

        public override void OnDisappearing() => WorkBench.OnDisappearing();

        public override void OnSleep() => WorkBench.OnSleep();
    }
}
