/*
 * Exposes the GUI library's ObservableObject under this app's Helpers namespace and adds nothing.
 */
namespace JustTranslate.Helpers
{
    public class ObservableObject : GUI.Utilities.ObservableObject
    {
    }
}
