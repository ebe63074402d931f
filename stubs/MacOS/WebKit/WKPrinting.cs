// Stand-in for AppKit's NSPrintOperation, on the WebKit stand-in: there is no printer, so running the operation
// writes the printed page to a PDF file and reports it on the host log.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Foundation;

namespace AppKit
{
	public class NSPrintOperation : NSObject
	{
		static int count;
		readonly Func<string, Task> writePdf;

		public NSPrintOperation(NSPrintInfo printInfo, Func<string, Task> writePdf)
		{
			PrintInfo = printInfo;
			this.writePdf = writePdf;
		}

		public NSPrintInfo PrintInfo { get; }

		public bool RunOperation()
		{
			var file = Path.Combine(Path.GetTempPath(), $"print-{Environment.ProcessId}-{Interlocked.Increment(ref count)}.pdf");
			writePdf(file).GetAwaiter().GetResult();
			Stubs.MacOS.Host.Log("[print] " + file);
			return true;
		}
	}
}
