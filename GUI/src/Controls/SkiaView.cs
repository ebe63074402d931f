namespace GUI.Controls
{
	using System;
	using Xamarin.Forms;
	using SkiaSharp;

	/// <summary>
	/// Subclasses supply OnPaintSurface and call Invalidate; listeners on Invalidated do the
	/// redraw.
	/// </summary>
	public class SkiaView : View
	{
		public Action<SKSurface, SKImageInfo> OnPaintSurface { get; set; }

		// Event for notifying that the bitmap has been invalidated.
		public event EventHandler Invalidated;

		// Method to invalidate the bitmap.
		public void Invalidate()
		{
			Invalidated?.Invoke(this, new EventArgs());
		}

		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			// Always asks for the whole constraint, even when unbounded.
			return new SizeRequest(new Size(widthConstraint, heightConstraint));
		}

		public SkiaView()
		{
		}
	}
}
