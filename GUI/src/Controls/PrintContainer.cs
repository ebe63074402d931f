/*
 * Splits its area into two side-by-side halves, a PrintCanvas on the left and a FormsWebView on
 * the right, then loads the web view with an inline HTML string.
 */
using Xamarin.Forms;
using GUI.Enumerations;

namespace GUI.Controls
{
	public class PrintContainer : ContentView
	{
		public FormsWebView WebView { get; private set; }


		public PrintCanvas PrintCanvas { get; private set; }

		public PrintContainer()
		{
			AbsoluteLayout printView = new AbsoluteLayout();
			PrintCanvas = new PrintCanvas();
			AbsoluteLayout.SetLayoutBounds(PrintCanvas, new Rectangle(0, 0, 0.5, 1));
			AbsoluteLayout.SetLayoutFlags(PrintCanvas, AbsoluteLayoutFlags.All);
			printView.Children.Add(PrintCanvas);

			WebView = new FormsWebView();
			// With proportional x of 1 and width 0.5, the view's right edge meets the layout's
			// right edge, so it fills the right half.
			AbsoluteLayout.SetLayoutBounds(WebView, new Rectangle(1, 0, 0.5, 1));
			AbsoluteLayout.SetLayoutFlags(WebView, AbsoluteLayoutFlags.All);
			printView.Children.Add(WebView);

			Content = printView;
			WebView.ContentType = WebViewContentType.StringData;
			WebView.Source = "<html><body>Hello World</body></html>";

			this.ForceLayout();
		}
	}
}
