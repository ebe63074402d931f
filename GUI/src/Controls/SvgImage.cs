/*
 * Shows an SVG as a Xamarin.Forms view. When the bound source changes, the SVG is read from a
 * stream, URI or file into an SKSvg picture. Each paint scales that picture to the surface by the
 * Aspect mode, centers it and rotates it about the surface center. Loading runs asynchronously and
 * only replaces the shared _skSvg field, which painting reads; while no picture is loaded, a paint
 * just clears the canvas.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml;
using GUI.Extensions;
using PCLExt.FileStorage;
using PCLExt.FileStorage.Files;
using PCLExt.FileStorage.Folders;
using SkiaSharp.Extended.Svg;
using Xamarin.Forms;
using FileAccess = PCLExt.FileStorage.FileAccess;

namespace GUI.Controls
{
    internal class SvgImage : SkiaView
    {
        #region Fields

        /// <summary>
        /// Registered under the name SvgSource, which is the name OnPropertyChanged compares
        /// against to start a reload; the CLR wrapper is called Source.
        /// </summary>
        public static BindableProperty SvgSourceProperty = BindableProperty.Create("SvgSource", typeof(ImageSource), typeof(SvgImage), default(ImageSource), BindingMode.OneWay);

        public static BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(SvgImage), Aspect.AspectFit, BindingMode.OneWay);

        public static BindableProperty ImageRotationProperty = BindableProperty.Create(nameof(ImageRotation), typeof(float), typeof(SvgImage), (float) 0, BindingMode.OneWay, propertyChanged: null);
        #endregion Fields
        /// <summary>
        /// The most recently loaded SVG: each load replaces it with a new instance, and
        /// PaintSurface reads it.
        /// </summary>
        private SkiaSharp.Extended.Svg.SKSvg _skSvg;

        #region Properties

        public ImageSource Source
        {
            set { SetValue(SvgSourceProperty, value); }
            get { return (ImageSource) GetValue(SvgSourceProperty); }
        }

        public Aspect Aspect
        {
            set { SetValue(AspectProperty, value); }
            get { return (Aspect) GetValue(AspectProperty); }
        }

        public float ImageRotation
        {
            set
            {
                SetValue(ImageRotationProperty, value);
                // Asks for a repaint so the new angle is drawn.
                Invalidate();
            }
            get { return (float) GetValue(ImageRotationProperty); }
        }
        #endregion Properties

        public SvgImage()
        {
            _skSvg = null;

            // Makes PaintSurface the base view's paint callback.
            OnPaintSurface = PaintSurface;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == SvgSourceProperty.PropertyName)
            {
                LoadImage();
            }
        }

        private void PaintSurface(SkiaSharp.SKSurface surface, SkiaSharp.SKImageInfo info)
        {
            var canvas = surface.Canvas;
            canvas.Clear();

            // Skips drawing for an empty surface or a missing picture, where the scale ratios
            // below would be meaningless.
            if (info.Width > 0 && info.Height > 0 && _skSvg != null && _skSvg.Picture != null)
            {
                // Example: a 100x50 picture on a 300x300 surface gives ratioY 6 and ratioX 3. Any
                // Aspect other than AspectFit and AspectFill keeps this non-uniform stretch, which
                // fills the surface exactly.
                var ratioY = (info.Height / _skSvg.Picture.CullRect.Height);
                var ratioX = (info.Width / _skSvg.Picture.CullRect.Width);
                var matrix = SkiaSharp.SKMatrix.CreateScale(ratioX, ratioY);

                if (Aspect == Aspect.AspectFit)
                {
                    // AspectFit uses the smaller ratio, so 3 in the example, and the whole picture
                    // fits as 300x150.
                    if (ratioY < ratioX)
                    {
                        matrix = SkiaSharp.SKMatrix.CreateScale(ratioY, ratioY);
                    }
                    else
                    {
                        matrix = SkiaSharp.SKMatrix.CreateScale(ratioX, ratioX);
                    }
                }
                else if (Aspect == Aspect.AspectFill)
                {
                    // AspectFill uses the larger ratio, so 6 in the example, giving 600x300, which
                    // covers the surface and is cropped.
                    if (ratioY < ratioX)
                    {
                        matrix = SkiaSharp.SKMatrix.CreateScale(ratioX, ratioX);
                    }
                    else
                    {
                        matrix = SkiaSharp.SKMatrix.CreateScale(ratioY, ratioY);
                    }
                }

                // then center it
                var newRect = matrix.MapRect(_skSvg.Picture.CullRect);
                // Shifts by half the size difference. Fit example: TransY -= (150-300)/2, moving
                // it 75 down. Fill example: TransX -= (600-300)/2, cropping 150 from each side.
                matrix.TransX -= (newRect.Width - info.Width) / 2;
                matrix.TransY -= (newRect.Height - info.Height) / 2;

                // Rotates the canvas about the surface center before drawing, so the scaled and
                // centered picture turns in place.
                canvas.RotateDegrees(ImageRotation, info.Width / 2f, info.Height / 2f);
                canvas.DrawPicture(_skSvg.Picture, ref matrix);
            }
        }

        private async void LoadImage()
        {
            // Chooses the loader by source type; any other source type leaves the previous picture
            // in place.
            if (Source is StreamImageSource)
            {
                var stream = await ((IStreamImageSource)Source).GetStreamAsync();

                using (stream)
                {
                    LoadImageFromStream(stream);
                }
            }
            else if (Source is UriImageSource)
            {
                _skSvg = new SKSvg();

                var stream = await (Source as UriImageSource).GetStreamAsync();

                using (stream)
                {
                    LoadImageFromStream(stream);
                }
            }
            else if (Source is FileImageSource)
            {
                await LoadFromFileAsync((Source as FileImageSource).GetSystemPath());
            }
        }

        private async Task LoadFromFileAsync(string path)
        {
            IFile file = null;

            // Rooted paths are opened directly. Relative paths resolve under the app root folder,
            // where OpenIfExists creates the file if it does not exist.
            if (Path.IsPathRooted(path))
            {
                file = new FileFromPath(path);
            }
            else
            {
                var folder = new ApplicationRootFolder();
                file = await folder.CreateFileAsync(path, CreationCollisionOption.OpenIfExists);
            }

            await LoadImageFromFileAsync(file);
        }


        private async Task LoadImageFromFileAsync(IFile file)
        {
            using (var stream = await file.OpenAsync(FileAccess.Read))
            {
                LoadImageFromStream(stream);
            }
        }

        private void LoadImageFromStream(Stream stream)
        {
            _skSvg = new SKSvg();

            // Ignoring DTDs lets SVG files that carry a DOCTYPE load; the reader's default setting
            // rejects them with an exception.
            var validation = new XmlReaderSettings()
            {
                DtdProcessing = DtdProcessing.Ignore
            };
            
            using (var xmlReader = XmlReader.Create(stream, validation))
            {
                _skSvg.Load(xmlReader);
            }

            // The new picture is drawn on the next paint, which this asks for.
            Invalidate();
        }
    }
}
