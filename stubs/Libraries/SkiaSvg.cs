// Stand-in for SkiaSharp.Extended.Svg (SkiaSharp.Svg, not served for this framework): hands on to the served Svg.Skia.
using System.IO;
using System.Xml;
using SkiaSharp;

namespace SkiaSharp.Extended.Svg
{
    public class SKSvg
    {
        readonly global::Svg.Skia.SKSvg _svg = new global::Svg.Skia.SKSvg();

        public SKPicture Picture => _svg.Picture;

        public SKPicture Load(XmlReader reader)
        {
            var stream = new MemoryStream();
            using (var writer = XmlWriter.Create(stream)) writer.WriteNode(reader, true);
            stream.Position = 0;
            return _svg.Load(stream);
        }
    }
}
