/*
 * Draws a one-line divider with SkiaSharp; the bindable Color and Orientation properties choose
 * the stroke colour and whether the line runs vertically or horizontally through the middle. The
 * constructor hands PaintSurface to the base view's OnPaintSurface callback, and every property
 * change invalidates the view so the surface is painted again with current values.
 */
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using SkiaSharp;

namespace GUI.Controls
{
	public class Separator : SkiaView
	{
		public static readonly BindableProperty ColorProperty = BindableProperty
			.Create("Color", typeof(Color), typeof(Separator),
				defaultValue: Color.Default,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: null);
		public Color Color
		{
			get
			{
				return (Color)GetValue(Separator.ColorProperty);
			}
			set
			{
				SetValue(Separator.ColorProperty, value);
			}
		}


		public static readonly BindableProperty OrientationProperty = BindableProperty
			.Create("Oriontation", typeof(Orientation), typeof(Separator),
				defaultValue: Orientation.Vertical,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: null);
		public Orientation Orientation
		{
			get
			{
				return (Orientation)GetValue(Separator.OrientationProperty);
			}
			set
			{
				SetValue(Separator.OrientationProperty, value);
			}
		}

		public Separator() : base()
		{
			this.OnPaintSurface = PaintSurface;
		}

		/// <summary>
		/// Covers Color, Orientation and BackgroundColor alike, since all go through this override.
		/// </summary>
		protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			Invalidate();
		}


		private void PaintSurface(SKSurface surface, SKImageInfo info)
		{
			SKCanvas myCanvas = surface.Canvas;
			Color myColor = Color;
			SKColor myStrokeColor = SKColor.Empty;
			// Color.Default leaves the stroke as SKColor.Empty.
			if (myColor != Color.Default)
			{
				// Components in 0..1 are scaled to bytes; alpha above 0.9 becomes fully opaque, so
				// A=0.95 gives 255 rather than 242.
				myStrokeColor = new SKColor(
					(byte)(myColor.R * 255),
					(byte)(myColor.G * 255),
					(byte)(myColor.B * 255),
					(byte)(myColor.A > 0.9 ? 255 : myColor.A * 255)
				);
			}

			Color myBackgroundColor = this.BackgroundColor;
			SKColor mySkBackgroundColor = SKColor.Empty;
			if (myBackgroundColor != Color.Default)
			{
				mySkBackgroundColor = new SKColor(
					(byte)(myBackgroundColor.R * 255),
					(byte)(myBackgroundColor.G * 255),
					(byte)(myBackgroundColor.B * 255),
					(byte)(myBackgroundColor.A > 0.9 ? 255 : myBackgroundColor.A * 255)
				);
			}

			// Clearing first removes the previously drawn line.
			myCanvas.Clear(mySkBackgroundColor);


			if (info.Width > 0 && info.Height > 0)
			{


				using (var stroke = new SKPaint
				{
					Color = myStrokeColor,
					Style = SKPaintStyle.Stroke
				})
				{
					if (Orientation == Orientation.Vertical)
					{
						// Integer division picks the centre column, so width 5 gives x=2.
						myCanvas.DrawLine(info.Width / 2, 0, info.Width / 2, info.Height, stroke);
					}
					else
					{
						myCanvas.DrawLine(0, info.Height / 2, info.Width, info.Height / 2, stroke);
					}
				}
			}
		}
	}
}
