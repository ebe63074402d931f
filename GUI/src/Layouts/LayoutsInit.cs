/*
 * Provides a static Init method whose call runs no code.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GUI.Layouts
{
    public static class LayoutsInit
    {
        public static void Init()
        {

        }
    }
}
