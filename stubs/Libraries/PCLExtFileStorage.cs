// Stand-in for PCLExt.FileStorage and the maker's fork of it (not served by any registry): files and folders
// over System.IO, the root folders, and the fork's library/folder factories found through DependencyService.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PCLExt.FileStorage.Abstractions;
using Xamarin.Forms;

namespace PCLExt.FileStorage
{
    public enum FileAccess { Read, ReadAndWrite }
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }
    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        long Size { get; }
        Stream Open(FileAccess fileAccess);
        Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default);
        Task DeleteAsync(CancellationToken cancellationToken = default);
        Task<byte[]> ReadAllBytesAsync(CancellationToken cancellationToken = default);
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<ExistenceCheckResult> CheckExistsAsync(string name, CancellationToken cancellationToken = default);
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);
        Task<IFolder> GetFolderAsync(string name, CancellationToken cancellationToken = default);
        Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default);
        Task<IList<IFile>> GetFilesAsync(CancellationToken cancellationToken = default);
    }

    public static class PortablePath
    {
        public static char DirectorySeparatorChar => System.IO.Path.DirectorySeparatorChar;
        public static string Combine(params string[] paths) => System.IO.Path.Combine(paths);
    }

    public class BaseFile : IFile
    {
        public BaseFile(string path) { Path = path; }
        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }
        public long Size => new FileInfo(Path).Length;

        public Stream Open(FileAccess fileAccess) => fileAccess == FileAccess.Read
            ? new FileStream(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite)
            : new FileStream(Path, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite);

        public Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default) => Task.FromResult(Open(fileAccess));

        public Task DeleteAsync(CancellationToken cancellationToken = default)
        {
            if (!File.Exists(Path)) throw new FileNotFoundException(Path);
            File.Delete(Path);
            return Task.CompletedTask;
        }

        public Task<byte[]> ReadAllBytesAsync(CancellationToken cancellationToken = default) => Task.FromResult(File.ReadAllBytes(Path));
    }

    public class BaseFolder : IFolder
    {
        public BaseFolder(string path) { Path = path; }
        public string Name => System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
        public string Path { get; }

        string Full(string name) => System.IO.Path.Combine(Path, name);

        static IFile FileAt(string path) => DependencyService.Get<IFileFactory>()?.FromPath(path) ?? new BaseFile(path);

        public Task<ExistenceCheckResult> CheckExistsAsync(string name, CancellationToken cancellationToken = default) =>
            Task.FromResult(File.Exists(Full(name)) ? ExistenceCheckResult.FileExists
                : Directory.Exists(Full(name)) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound);

        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            var path = Full(desiredName);
            if (Directory.Exists(path))
            {
                if (option == CreationCollisionOption.FailIfExists) throw new IOException("Folder already exists: " + path);
                if (option == CreationCollisionOption.ReplaceExisting) Directory.Delete(path, true);
                if (option == CreationCollisionOption.GenerateUniqueName) path = Unique(path, Directory.Exists);
            }
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new BaseFolder(path));
        }

        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            var path = Full(desiredName);
            if (File.Exists(path))
            {
                if (option == CreationCollisionOption.FailIfExists) throw new IOException("File already exists: " + path);
                if (option == CreationCollisionOption.GenerateUniqueName) path = Unique(path, File.Exists);
                if (option == CreationCollisionOption.ReplaceExisting) File.Delete(path);
            }
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            if (!File.Exists(path)) File.WriteAllBytes(path, new byte[0]);
            return Task.FromResult(FileAt(path));
        }

        static string Unique(string path, Func<string, bool> exists)
        {
            var stem = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), System.IO.Path.GetFileNameWithoutExtension(path));
            var extension = System.IO.Path.GetExtension(path);
            int n = 2;
            while (exists($"{stem} ({n}){extension}")) n++;
            return $"{stem} ({n}){extension}";
        }

        public Task<IFolder> GetFolderAsync(string name, CancellationToken cancellationToken = default) =>
            Directory.Exists(Full(name)) ? Task.FromResult<IFolder>(new BaseFolder(Full(name))) : throw new DirectoryNotFoundException(Full(name));

        public Task<IFile> GetFileAsync(string name, CancellationToken cancellationToken = default) =>
            File.Exists(Full(name)) ? Task.FromResult(FileAt(Full(name))) : throw new FileNotFoundException(Full(name));

        public Task<IList<IFile>> GetFilesAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult<IList<IFile>>(Directory.GetFiles(Path).Select(FileAt).ToList());
    }
}

namespace PCLExt.FileStorage.Abstractions
{
    /// <summary>The platform's root folders, registered with DependencyService by the platform head.</summary>
    public interface IFolderFactory
    {
        string LocalStorage { get; }
        string ApplicationFolder { get; }
    }

    /// <summary>Makes the platform's file objects, registered with DependencyService by the platform head.</summary>
    public interface IFileFactory
    {
        IFile FromPath(string path);
    }

    /// <summary>The platform's user libraries.</summary>
    public interface ILibraryFactory
    {
        IFolder Documents { get; }
        IFolder Music { get; }
        IFolder Pictures { get; }
        IFolder Videos { get; }
    }

    public abstract class BaseLibrary : BaseFolder
    {
        protected BaseLibrary(IFolder folder) : base(folder.Path) { }
    }
}

namespace PCLExt.FileStorage.Files
{
    public class FileFromPath : BaseFile
    {
        public FileFromPath(string path) : base(System.IO.Path.GetFullPath(path)) { }
    }
}

namespace PCLExt.FileStorage.Folders
{
    /// <summary>The folder the application runs from (its assets lie below it).</summary>
    public class ApplicationRootFolder : BaseFolder
    {
        public ApplicationRootFolder() : base(DependencyService.Get<IFolderFactory>()?.ApplicationFolder ?? AppContext.BaseDirectory) { }
    }

    /// <summary>The application's own data folder, under the user's home.</summary>
    public class LocalRootFolder : BaseFolder
    {
        public LocalRootFolder() : base(Create(DependencyService.Get<IFolderFactory>()?.LocalStorage
            ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "JustTranslate"))) { }

        static string Create(string path) { Directory.CreateDirectory(path); return path; }
    }

    public class FolderFromPath : BaseFolder
    {
        public FolderFromPath(string path) : base(System.IO.Path.GetFullPath(path)) { }
    }
}
