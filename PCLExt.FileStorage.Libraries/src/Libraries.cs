using PCLExt.FileStorage.Abstractions;
using Xamarin.Forms;

namespace PCLExt.FileStorage.Libraries
{
    /// <summary>
    /// Documents folder on this platform, if supported.
    /// </summary>
    public class DocumentsLibrary : BaseLibrary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentsLibrary" /> class.
        /// </summary>
        public DocumentsLibrary()
            : base(DependencyService.Get<ILibraryFactory>().Documents)
        {

        }
    }

    /// <summary>
    /// Music folder on this platform, if supported.
    /// </summary>
    public class MusicLibrary : BaseLibrary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MusicLibrary" /> class.
        /// </summary>
        public MusicLibrary()
            : base(DependencyService.Get<ILibraryFactory>().Music)
        {

        }
    }

    /// <summary>
    /// Pictures folder on this platform, if supported.
    /// </summary>
    public class PicturesLibrary : BaseLibrary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PicturesLibrary" /> class.
        /// </summary>
        public PicturesLibrary()
            : base(DependencyService.Get<ILibraryFactory>().Pictures)
        {

        }
    }

    /// <summary>
    /// Videos folder on this platform, if supported.
    /// </summary>
    public class VideosLibrary : BaseLibrary
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VideosLibrary" /> class.
        /// </summary>
        public VideosLibrary()
            : base(DependencyService.Get<ILibraryFactory>().Videos)
        {

        }
    }
}
