/*
 * Navigation page that sets its bar text to white from either constructor.
 */
using Xamarin.Forms;

namespace GUI.Controls
{
	public class AppNavigationPage : NavigationPage
	{
		public AppNavigationPage()
		{
			Init();
		}

		public AppNavigationPage(Page parent)
			: base(parent)
		{
			Init();
		}

		protected void Init()
		{
			BarTextColor = Color.White;
		}
	}
}
