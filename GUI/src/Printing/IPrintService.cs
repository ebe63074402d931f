/*
 * Platform printing: InitPrintService receives a PrintContainer, GetWebViewForPrinting supplies a
 * web view, and PrintAsync prints.
 */
using System.Threading.Tasks;
using GUI.Controls;

namespace GUI.Printing
{
    /// <summary>The platform's printing, registered with DependencyService.</summary>
    public interface IPrintService
    {
        void InitPrintService(PrintContainer container);
        FormsWebView GetWebViewForPrinting();
        Task PrintAsync();
    }
}
