using System;
using System.IO;
using Fennovan.JalsaVel.DocumentDescription;
using Xunit;

namespace Fennovan.JalsaVel.Tests
{
    /// <summary>
    /// Which kind of original file (a book, or an .acsm to fulfil) the reader makes of a path, a
    /// download address, or a download's content type. The library view model is passed as null:
    /// these paths do not read it.
    /// Not covered: LibraryItemComparer. Every LibraryItem overrides CoverImage (a PresentationCore
    /// ImageSource), which neither compiles in this project nor loads under Mono, and both of the
    /// program's own item classes need AppSettings paths (App) to be made.
    /// </summary>
    public class LibraryFileTests
    {
        private static void WithTemporaryFolder(Action<string> test)
        {
            TestBooks.WithAppSettingsFolder("s_temporaryPath", test);
        }

        [Fact]
        public void LocalFileIsABookOrAnAcsmByItsExtensionInAnyCase()
        {
            // As the library's own file picker passes the flags: not temporary, internal.
            OriginalFile epub = OriginalFile.CreateOriginalFile("/books/novel.epub", null, false, true);
            Assert.IsType<DocumentOriginalFile>(epub);
            Assert.Equal("/books/novel.epub", epub.Filename);
            Assert.False(epub.IsTemporaryFile);
            Assert.True(epub.IsInternalDownload);

            Assert.IsType<DocumentOriginalFile>(OriginalFile.CreateOriginalFile("/books/SCAN.PDF", null, false, false));

            OriginalFile acsm = OriginalFile.CreateOriginalFile("/tmp/Loan.Acsm", null, true, false);
            Assert.IsType<AcsmOriginalFile>(acsm);
            Assert.True(acsm.IsTemporaryFile);
            Assert.False(acsm.IsInternalDownload);

            Assert.Null(OriginalFile.CreateOriginalFile("/books/notes.txt", null, false, false));
            Assert.Null(OriginalFile.CreateOriginalFile("/books/epub", null, false, false));
            Assert.Null(OriginalFile.CreateOriginalFile("/books/novel.epub.bak", null, false, false));
        }

        [Fact]
        public void DownloadIsNamedByItsAddressOrElseByItsContentType()
        {
            WithTemporaryFolder(temp =>
            {
                // By the last segment of the address, saved under that name as a temporary file.
                OriginalFile byName = OriginalFile.CreateOriginalFile(new Uri("http://127.0.0.1:8080/store/loan.acsm?id=7"), null, true);
                Assert.IsType<AcsmOriginalFile>(byName);
                Assert.Equal(Path.Combine(temp, "loan.acsm"), byName.Filename);
                Assert.True(byName.IsTemporaryFile);
                Assert.True(byName.IsInternalDownload);
                Assert.Null(OriginalFile.CreateOriginalFile(new Uri("http://127.0.0.1:8080/store/get"), null, true));
                Assert.Null(OriginalFile.CreateOriginalFile(new Uri("http://127.0.0.1:8080/"), null, true));

                // By the content type (parameters allowed), whose extension is appended to the name.
                OriginalFile byType = OriginalFile.CreateOriginalFile(new Uri("http://127.0.0.1:8080/store/get"), "application/epub+zip; charset=binary", null, false);
                Assert.IsType<DocumentOriginalFile>(byType);
                Assert.Equal(Path.Combine(temp, "get.epub"), byType.Filename);
                Assert.True(byType.IsTemporaryFile);
                Assert.False(byType.IsInternalDownload);
                Assert.Equal(Path.Combine(temp, "get.pdf"),
                    OriginalFile.CreateOriginalFile(new Uri("http://127.0.0.1:8080/store/get"), "application/pdf", null, false).Filename);

                // An address with no last segment gets a made-up name.
                OriginalFile unnamed = OriginalFile.CreateOriginalFile(new Uri("http://127.0.0.1:8080/"), "application/vnd.adobe.adept+xml", null, true);
                Assert.IsType<AcsmOriginalFile>(unnamed);
                Assert.Equal(temp, Path.GetDirectoryName(unnamed.Filename));
                Assert.Matches("^[0-9a-f]{32}\\.acsm$", Path.GetFileName(unnamed.Filename));

                Assert.Null(OriginalFile.CreateOriginalFile(new Uri("http://127.0.0.1:8080/store/get"), "text/html; charset=utf-8", null, true));
            });
        }

        [Fact]
        public void BookFileThatIsGoneIsNotAddedAndNothingOpens()
        {
            string missing = Path.Combine(TestBooks.NewFolder(), "gone.epub");
            OriginalFile file = OriginalFile.CreateOriginalFile(missing, null, false, true);

            Assert.False(file.AddOriginalFile());
            file.OpenOriginalFile();
        }
    }
}
