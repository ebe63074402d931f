/*
 * Shows one app-wide busy popup. The static _current field holds the open dialog, a show opens it
 * at most once, and CloseAsync removes it.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace jalada.Components.GUI.Views
{
    /// <summary>A popup with a running activity indicator, shown while a long operation runs.</summary>
    public class BusyDialog : PopupPage
    {
        static BusyDialog _current;

        BusyDialog()
        {
            Content = new ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        }

        public static async Task ShowBusyStateAsync()
        {
            // Repeated shows add nothing, so a single close ends the busy state.
            if (_current != null)
                return;
            _current = new BusyDialog();
            await PopupNavigation.Instance.PushAsync(_current);
        }

        public static async Task CloseAsync()
        {
            var dialog = _current;
            // This is cleared before the await, so a show during removal makes a new dialog. The
            // stack check skips a popup that was already dismissed.
            _current = null;
            if (dialog != null && System.Linq.Enumerable.Contains(PopupNavigation.Instance.PopupStack, dialog))
                await PopupNavigation.Instance.RemovePageAsync(dialog);
        }
    }
}
