/*
 * Checks that each storage library of the file-storage package maps to its folder under the
 * fixture's home. A file written through the library's API must be readable at that path with
 * ordinary System.IO. The videos library maps to the folder named Movies.
 */
using System.IO;
using System.Threading.Tasks;
using PCLExt.FileStorage;
using PCLExt.FileStorage.Libraries;
using Xunit;

namespace JustTranslate.Tests
{
    /// <summary>The storage libraries, over the library factory that the program registers at start.</summary>
    [Collection("app")]
    public class StorageTests
    {
        public StorageTests(AppFixture app) { }

        [Fact]
        public async Task EachLibraryIsItsFolderUnderHomeAndHoldsAFileWrittenIntoIt()
        {
            var libraries = new (IFolder Library, string Folder)[]
            {
                (new DocumentsLibrary(), "Documents"), (new MusicLibrary(), "Music"), (new PicturesLibrary(), "Pictures"), (new VideosLibrary(), "Movies"),
            };
            foreach (var (library, folder) in libraries)
            {
                // ReplaceExisting lets the test run again over a note left by an earlier run.
                var file = await library.CreateFileAsync("note.txt", CreationCollisionOption.ReplaceExisting);
                using (var writer = new StreamWriter(await file.OpenAsync(PCLExt.FileStorage.FileAccess.ReadAndWrite)))
                    await writer.WriteAsync(folder);
                // Reads with System.IO directly, so the path is checked independently of the
                // library.
                Assert.Equal(folder, File.ReadAllText(Path.Combine(AppFixture.Home, folder, "note.txt")));
            }
        }
    }
}
