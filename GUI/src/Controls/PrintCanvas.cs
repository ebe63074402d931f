/*
 * A content view whose only content is a fixed placeholder text label.
 */
using Xamarin.Forms;

namespace GUI.Controls
{
	public class PrintCanvas : ContentView
	{
		public PrintCanvas()
		{
			Content = new Label() { Text = "Hello View" };
		}
	}
}
