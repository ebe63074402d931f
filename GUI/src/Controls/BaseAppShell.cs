/*
 * Master-detail page that raises events for its navigation back button and for game keys, and
 * exposes a bindable flag for whether that back button is shown.
 */
using System;
using GUI.Interface;
using Xamarin.Forms;

namespace GUI.Controls
{
    public class BaseAppShell : MasterDetailPage
    {
        public event EventHandler NavBackButtonClicked;
        public event EventHandler<GameKeyEventArgs> KeyPressed;

        public static readonly BindableProperty IsNavBackButtonVisibleProperty =
            BindableProperty.Create(nameof(IsNavBackButtonVisible), typeof(bool), typeof(BaseAppShell), false, BindingMode.OneWay);

        public bool IsNavBackButtonVisible { get => (bool)GetValue(IsNavBackButtonVisibleProperty); set => SetValue(IsNavBackButtonVisibleProperty, value); }

        public BaseAppShell()
        {
        }

        public void NotifyBackButtonClicked()
        {
            if (NavBackButtonClicked != null)
            {
                NavBackButtonClicked(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Wraps the key in new args, runs every KeyPressed handler, and returns the Handled flag
        /// they leave on it; with no subscribers it returns false.
        /// </summary>
        public bool setPressedKey(GameKey key)
        {
            if (KeyPressed != null)
            {
                GameKeyEventArgs e = new GameKeyEventArgs(key);
                KeyPressed(this, e);

                return e.Handled;
            }
            return false;
        }
    }
}
