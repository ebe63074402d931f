using System.Linq;
using JustTranslate.Views;
using Xunit;

namespace JustTranslate.Tests
{
    [Collection("app")]
    public class AppTests
    {
        readonly AppFixture _app;

        public AppTests(AppFixture app) { _app = app; }

        [Fact]
        public void ShellHoldsTheMenuAndTheWorkbenchWithItsLanguages()
        {
            var shell = AppShell.Current;
            Assert.IsType<AppShellMaster>(shell.Master);
            Assert.IsType<WorkBenchPage>(((AppNavigation)shell.Detail).RootPage);
            var model = shell.WorkBenchModel;
            Assert.Equal("*", model.SourceModel.Languages.First().Code);
            Assert.DoesNotContain(model.TargetModel.Languages, l => l.Code == "*");
            Assert.Equal(("en", "de"), _app.StartLanguages);
            Assert.Equal("From:", model.SourceModel.Title);
            Assert.Equal("To:", model.TargetModel.Title);
        }
    }
}
