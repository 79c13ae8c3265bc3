using System;
using System.IO;
using System.Xml.Linq;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Interop;
using Xunit;

namespace Fennovan.JalsaVel.Tests
{
    /// <summary>
    /// Adding a book: the library loads it silently with DocumentLoader (LibraryItem.CreateNewInstance)
    /// and keeps what DocumentMetadata reads from it in the book's content record.
    /// Not covered here because the path cannot run under Mono: page count
    /// (DocumentPrivateData builds a PermissionSet whose descriptions read App strings; the page
    /// manager reads App.Instance), reading, TOC, search and word selection (all go through
    /// Document, whose Image field is a PresentationCore type), and the protected-book lock
    /// (DocumentLoader.DisplayMessage names App, so the no-licence path throws before it locks).
    /// </summary>
    public class ReadingTests
    {
        private const string EpubMimeType = "application/epub+zip";
        private const string PdfMimeType = "application/pdf";

        private static IntPtr LoadSilently(string path, string mimeType, out DocumentLoader loader)
        {
            loader = new DocumentLoader(new Uri(path).ToString(), mimeType, true);
            return loader.Load();
        }

        [Fact]
        public void AddedEpubAndPdfLoadAndTheirTitleAndCreatorAreRead()
        {
            string folder = TestBooks.NewFolder();
            string epub = TestBooks.WriteEpub(folder, "Tähtien tie", "Ilse Varga",
                new[] { "The road began at the salt flats.", "Night fell over the dunes.", "Morning came." });

            IntPtr document = LoadSilently(epub, EpubMimeType, out DocumentLoader loader);
            Assert.NotEqual(IntPtr.Zero, document);
            Assert.Equal(DocLoadResult.SuccessfullyLoaded, loader.Result);
            var metadata = new DocumentMetadata(document);
            Assert.Equal("Tähtien tie", metadata.Title);
            Assert.Equal("Ilse Varga", metadata.Author);
            Assert.Equal("Test Press", metadata.Publisher);
            Assert.StartsWith("urn:uuid:", metadata.Identifier);

            // A PDF carries only title and author; the keys it lacks read as empty, never null.
            string pdf = TestBooks.WritePdf(folder, "Field Notes", "Aro Kallas", new[] { "First page.", "Second page." });
            IntPtr pdfDocument = LoadSilently(pdf, PdfMimeType, out DocumentLoader pdfLoader);
            Assert.NotEqual(IntPtr.Zero, pdfDocument);
            Assert.Equal(DocLoadResult.SuccessfullyLoaded, pdfLoader.Result);
            var pdfMetadata = new DocumentMetadata(pdfDocument);
            Assert.Equal("Field Notes", pdfMetadata.Title);
            Assert.Equal("Aro Kallas", pdfMetadata.Author);
            Assert.Equal(string.Empty, pdfMetadata.Publisher);
            Assert.Equal(string.Empty, pdfMetadata.Identifier);
        }

        [Fact]
        public void MetadataKeptInTheContentRecordReadsBackAndAMissingTitleIsRejected()
        {
            // ContentRecord writes each piece with GetXElement(DigitalPublishingNamespace) and reads
            // the metadata block back with the XElement constructor.
            string pdf = TestBooks.WritePdf(TestBooks.NewFolder(), "Field Notes", "Aro Kallas", new[] { "Only page." });
            var fromBook = new DocumentMetadata(LoadSilently(pdf, PdfMimeType, out _));

            XElement block = fromBook.GetXElement(DocumentXmlNamespaces.DigitalPublishingNamespace);
            Assert.Equal(DocumentMetadata.XmlName, block.Name.LocalName);
            var reread = new DocumentMetadata(XElement.Parse(block.ToString()));
            Assert.Equal("Field Notes", reread.Title);
            Assert.Equal("Aro Kallas", reread.Author);
            Assert.Equal(string.Empty, reread.Publisher);
            Assert.Equal(string.Empty, reread.Identifier);

            block.Element(DocumentXmlNamespaces.DublinCodeNamespace + "title").Remove();
            Assert.Throws<InvalidDataException>(() => new DocumentMetadata(block));
        }

        [Fact]
        public void RangeWithNoBeginningTakesTheNextOne()
        {
            // A search moves its range's beginning past each hit with ResetBeginning.
            var end = new Location(IntPtr.Zero);
            var range = new Range(null, end);
            Assert.False(range.IsValid);

            var beginning = new Location(IntPtr.Zero);
            range.ResetBeginning(beginning);
            Assert.Same(beginning, range.Beginning);
            Assert.True(range.IsValid);
        }
    }
}
