using Xamarin.Forms;

namespace GUI.Controls
{
    /// <summary>
    /// Class having a listbox.
    /// </summary>
    public class ListBox : ListView
    {
    }
}
