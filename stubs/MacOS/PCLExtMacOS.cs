// Stand-in for the macOS part of the maker's PCLExt.FileStorage fork (not served by any registry): the platform's
// folders, libraries and files, over System.IO under $HOME.
using System;
using System.IO;
using Foundation;
using PCLExt.FileStorage.Abstractions;

namespace PCLExt.FileStorage.MacOS
{
    static class Home
    {
        public static string Folder(params string[] parts) =>
            Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Path.Combine(parts));
    }

    /// <summary>The application's data folder (~/Library/Application Support/&lt;app&gt;) and its program folder.</summary>
    public class FolderFactory : IFolderFactory
    {
        public string LocalStorage => Home.Folder("Library", "Application Support", "JustTranslate");
        public string ApplicationFolder => AppContext.BaseDirectory;
    }

    public class LibraryFactory : ILibraryFactory
    {
        static IFolder Library(string name) => new BaseFolder(Directory.CreateDirectory(Home.Folder(name)).FullName);

        public IFolder Documents => Library("Documents");
        public IFolder Music => Library("Music");
        public IFolder Pictures => Library("Pictures");
        public IFolder Videos => Library("Movies");
    }

    public class FileFactory : IFileFactory
    {
        public IFile FromPath(string path) => new MacFileImplementation(NSUrl.FromFilename(path));
    }

    /// <summary>A file named by its URL.</summary>
    public class MacFileImplementation : BaseFile
    {
        public MacFileImplementation(NSUrl url) : base(url.Path)
        {
            Url = url;
        }

        public NSUrl Url { get; }
    }
}
