using System;
using System.Linq;
using GUI.Controls;
using SkiaSharp.Views.WPF;
using Xamarin.Forms;
using Xamarin.Forms.Platform.WPF;

[assembly: ExportRenderer(typeof(SkiaView), typeof(GUI.WPF.Controls.SkiaViewRenderer))]

namespace GUI.WPF.Controls
{
    /// <summary>
    /// OnPaintSurface from the given SkiaView is transferred to the actual SKElement allocated for the drawing on WPF
    /// </summary>
    public class SkiaViewRenderer : ViewRenderer<SkiaView, SKElement>
    {
        /// <summary>
        /// The native SKElement is created once; later elements reuse it.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<SkiaView> e)
        {
            //setup 
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    var canvas = new SKElement();
                    canvas.PaintSurface += OnPaintSurface;
                    SetNativeControl(canvas);
                }


                // The lambda cannot be unsubscribed, so this size handler stays attached to every
                // element ever shown.
                e.NewElement.SizeChanged += (s, a) => SetSize();
                SetSize();
                // Invalidated is detached when the element is cleared, unlike the size handler.
                e.NewElement.Invalidated += OnInvalidated;
            }
            else { 
                if (e.OldElement != null)
                {
                    e.OldElement.Invalidated -= OnInvalidated;

                    if(Control != null)
                        Control.PaintSurface -= OnPaintSurface;

                }
            }
        }

        void OnPaintSurface(object sender, SkiaSharp.Views.Desktop.SKPaintSurfaceEventArgs e)
        {
            // Painting does nothing when the element has no paint callback set.
            Element.OnPaintSurface?.Invoke(e.Surface, e.Info);
        }

        void OnInvalidated(object sender, EventArgs e)
        {
            Control?.InvalidateVisual();
        }

        void SetSize()
        {
            // Negative sizes mean the layout has not run yet and are skipped; for example height
            // -1 leaves the control height unchanged.
            if (Control != null && Element.Height >= 0)
            {
                Control.Height = Element.Height;
            }

            if (Control != null && Element.Width >= 0)
            {
                Control.Width = Element.Width;
            }
        }
    }
}
