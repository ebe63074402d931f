using System;
using System.IO;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GUI.Extensions
{
    /// <summary>XAML: an image from an embedded resource of this library, e.g. Source=GUI.Assets.newspaper.svg.</summary>
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider) =>
            Source == null ? null : ImageSource.FromResource(Source, typeof(ImageResourceExtension).GetTypeInfo().Assembly);
    }

    public static class ImageSourceExtension
    {
        /// <summary>The file's path with the platform's separators.</summary>
        public static string GetSystemPath(this FileImageSource source) => source.File?.Replace('/', Path.DirectorySeparatorChar);
    }
}
