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
            // The old element is detached whether it is cleared or replaced, before the new one is
            // attached.
            if (e.OldElement != null)
            {
                e.OldElement.Invalidated -= OnInvalidated;
                e.OldElement.SizeChanged -= OnElementSizeChanged;

                if(Control != null)
                    Control.PaintSurface -= OnPaintSurface;

            }
            //setup 
            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    SetNativeControl(new SKElement());
                }
                // Attached for each new element, since detaching the old one removes it.
                Control.PaintSurface += OnPaintSurface;


                e.NewElement.SizeChanged += OnElementSizeChanged;
                SetSize();
                e.NewElement.Invalidated += OnInvalidated;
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

        void OnElementSizeChanged(object sender, EventArgs e)
        {
            SetSize();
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
