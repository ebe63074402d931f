/*
 * Renders the shared JFrame layout on WPF as a frame whose native control carries a drop shadow
 * effect while the element's HasShadow is true. The effect is set when an element is attached,
 * again each time the control is resized to a non-zero size, and whenever HasShadow changes;
 * turning HasShadow off clears it. The size handler is attached in OnElementChanged and detached
 * in Dispose, and both paths read Element and Control, so they run only while the renderer holds a
 * native control.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using GUI.WPF.Controls;
using Xamarin.Forms.Platform.WPF;
using JFrame = GUI.Layouts.JFrame;

[assembly: ExportRenderer(typeof(JFrame), typeof(JFrameRenderer))]

namespace GUI.WPF.Controls
{
    /// <summary>
    /// Custom implementation of the Frame implementation for desktop, which can be used
    /// to draw a nice shadow around views.
    /// </summary>
    internal class JFrameRenderer : FrameRenderer
    {
        /// <summary>
        /// Copy of the element's background color, taken when an element is attached; later
        /// property changes do not refresh it.
        /// </summary>
        private Xamarin.Forms.Color backgroundColor;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Frame> e)
        {
            // Runs before the checks below, which rely on Control as the base setup leaves it.
            base.OnElementChanged(e);

            // The handler is detached first, so it is attached once for the current element and
            // not at all once the element is cleared; Dispose detaches it too.
            if (Control != null)
                Control.SizeChanged -= OnControlSizeChanged;

            if (Control != null && e.NewElement != null)
            {
                backgroundColor = e.NewElement.BackgroundColor;

                Control.SizeChanged += OnControlSizeChanged;

                // Applies the shadow at once for a new element, without waiting for its first
                // resize.
                if (Element.HasShadow)
                    UpdateShadowAsync();
            }
        }

        void OnControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Layout passes that report a zero width or height are skipped, so a resize to 0 by
            // 120 leaves the current effect in place.
            if (Element.HasShadow && Control.ActualWidth > 0 && Control.ActualHeight > 0)
            {
                UpdateShadowAsync();
            }
        }

        protected async void UpdateShadowAsync()
        {
            if (Element.HasShadow)
            {
                // A new DropShadowEffect replaces the old one on each call, so repeated resizes do
                // not stack effects.
                Control.Effect = new DropShadowEffect
                {
                    Color = new System.Windows.Media.Color()
                    {
                        A = 0,
                        R = 0,
                        G = 0,
                        B = 0
                    },
                    Direction = 320,
                    ShadowDepth = 5,
                    Opacity = 0.5
                };
            }
            else
            {
                // Reached when a HasShadow change turns the shadow off, removing the effect from
                // the control.
                Control.Effect = null;
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Before the native control exists there is nothing to update, so only the base
            // handling runs.
            if (Control == null)
                return;

            if (sender is Xamarin.Forms.Frame)
            {
                // Matched by literal name; size changes reach the shadow through
                // OnControlSizeChanged instead.
                if (e.PropertyName == "HasShadow")
                {
                    UpdateShadowAsync();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The handler is detached only on the managed disposal path, while Control is still
            // set.
            if (disposing && Control != null)
                Control.SizeChanged -= OnControlSizeChanged;

            base.Dispose(disposing);
        }
    }
}
