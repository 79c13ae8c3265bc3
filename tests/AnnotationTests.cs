/*
 * Tests saving and loading of per-book annotation files and content records. Each test writes
 * files into a fresh folder, runs the program's load, change and save methods on them, and checks
 * what comes back. The annotation tests run inside WithAnnotationsFolder and expect the .annot
 * files to appear in the folder it hands them. The record tests write the XML by hand with
 * WriteRecord and the fixed private data, then build a ContentRecord from the path without its
 * .xml ending. The round-trip tests make their assertions on a freshly loaded object rather than
 * on the one that was saved, so they check what actually reached the file.
 */
using System;
using System.IO;
using System.Linq;
using Fennovan.JalsaVel.DocumentDescription;
using Xunit;

namespace Fennovan.JalsaVel.Tests
{
    /// <summary>
    /// A book's highlights, notes and bookmarks (AnnotationFile) and its reading state kept in the
    /// content record (ContentRecord with DocumentPrivateData and DocumentLastRead).
    /// Not covered under Mono: ordering by location (AnnotationLocationComparer needs a
    /// ViewModelDoc over a Document, whose constructor makes a PresentationCore DrawingImage),
    /// deleting one annotation (AnnotationFile.DeleteAnnotation calls Document.RemoveHighlight, so
    /// it cannot be compiled without loading Document and its PresentationCore fields), and
    /// making a record from an opened book (ContentRecord(IntPtr, ...) builds a PermissionSet,
    /// whose permission descriptions call App.GetString). Records are therefore written here in
    /// the layout ContentRecord.SaveFile writes, then loaded, changed and saved by the program.
    /// </summary>
    public class AnnotationTests
    {
        /// <summary>
        /// Passes the test a folder that TestBooks.WithAppSettingsFolder prepares under the name
        /// s_annotationsPath; the tests below expect AnnotationFile to read and write its .annot
        /// files in that folder.
        /// </summary>
        private static void WithAnnotationsFolder(Action<string> test)
        {
            TestBooks.WithAppSettingsFolder("s_annotationsPath", test);
        }

        /// <summary>
        /// Finds one annotation by its start position in the date-ordered list, with no type
        /// filter. SingleOrDefault gives null when nothing matches and throws when two annotations
        /// share a start, so the tests give each annotation its own start.
        /// </summary>
        private static Annotation ByStart(AnnotationFile file, string start)
        {
            return file.GetAnnotations(null, AnnotationOrder.ByDate, null).SingleOrDefault(a => a.Start == start);
        }

        [Fact]
        public void BookmarkHighlightAndNoteSurviveSaveAndLoad()
        {
            WithAnnotationsFolder(folder =>
            {
                // As ReaderViewModel.UpdateAnnotations does: add, then save.
                var file = new AnnotationFile("/books/novel.epub");
                // An empty end and an empty excerpt; the reload below expects this one to come
                // back as AnnotationType.Bookmark with an empty end.
                file.AddAnnotation(new Annotation("pos(10)", "", "", null), null);
                file.AddAnnotation(new Annotation("pos(20)", "pos(35)", "a highlighted line", null), null);
                var note = new Annotation("pos(40)", "pos(52)", "a noted line", null);
                // Content is given only to this annotation, and it alone is expected back as a
                // Note; the angle brackets and ampersand must survive the XML round trip
                // unchanged.
                note.UpdateContent("my note <with> & marks");
                file.AddAnnotation(note, null);
                file.Save();
                Assert.True(File.Exists(Path.Combine(folder, "novel.epub.annot")));

                // The file is found by the book's file name alone, wherever the book lies.
                var reloaded = new AnnotationFile(new Uri("file:///elsewhere/novel.epub"));
                reloaded.Load();
                Assert.Equal(3, reloaded.GetAnnotations(null, AnnotationOrder.ByDate, null).Length);
                // Three distinct Index values mean the save and load gave each annotation its own
                // index rather than a shared one.
                Assert.Equal(3, reloaded.GetAnnotations(null, AnnotationOrder.ByDate, null).Select(a => a.Index).Distinct().Count());

                Annotation bookmark = ByStart(reloaded, "pos(10)");
                Assert.Equal(AnnotationType.Bookmark, bookmark.Type);
                Assert.Equal("", bookmark.End);
                Assert.NotNull(bookmark.Date);

                Annotation highlight = ByStart(reloaded, "pos(20)");
                Assert.Equal(AnnotationType.Highlight, highlight.Type);
                Assert.Equal("pos(35)", highlight.End);
                Assert.Equal("a highlighted line", highlight.Excerpt);
                // A highlight without content has no content date, while the note's content date
                // is expected to be set.
                Assert.Null(highlight.ContentDate);

                Annotation loadedNote = ByStart(reloaded, "pos(40)");
                Assert.Equal(AnnotationType.Note, loadedNote.Type);
                Assert.Equal("a noted line", loadedNote.Excerpt);
                Assert.Equal("my note <with> & marks", loadedNote.Content);
                Assert.NotNull(loadedNote.ContentDate);
                Assert.True(reloaded.AreThereExportableNotes);
            });
        }

        [Fact]
        public void StoredFileIsFilteredByTypeOrderedByDateAndDeletedWithItsBook()
        {
            WithAnnotationsFolder(folder =>
            {
                const string annotationsNamespace = "http://ns.adobe.com/digitaleditions/annotations";
                // Builds one stored annotation. The start argument is spliced in as a whole
                // attribute, so passing an empty string leaves the fragment with no start at all.
                // Every fragment ends at pos(99), and every content element has an empty date.
                Func<string, string, string, string, string> element = (date, start, excerpt, content) =>
                    "<annotation><dc:date>" + date + "</dc:date><target><fragment " + start + " end=\"pos(99)\"><text>" + excerpt +
                    "</text></fragment></target><content><dc:date/><text>" + content + "</text></content></annotation>";
                // The elements are written out of date order, and one of them lacks a start.
                // Loading must skip that one, leaving four of the five, and sorting by date has
                // real work to do.
                File.WriteAllText(Path.Combine(folder, "stored.epub.annot"),
                    "<annotationSet xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns=\"" + annotationsNamespace + "\">" +
                    element("2021-03-02T10:00:00", "start=\"pos(3)\"", "second", "") +
                    element("2021-03-01T10:00:00", "start=\"pos(1)\"", "first", "") +
                    element("2021-03-03T10:00:00", "start=\"pos(2)\"", "third", "a note") +
                    element("2021-03-04T10:00:00", "", "no start: skipped", "") +
                    element("2021-03-05T10:00:00", "start=\"pos(4)\"", "fifth", "") +
                    "</annotationSet>");

                var file = new AnnotationFile("stored.epub");
                file.Load();
                Assert.Equal(4, file.GetAnnotations(null, AnnotationOrder.ByDate, null).Length);
                // Only the pos(2) element has content text, and it is the only note; no element
                // comes back as a bookmark.
                Assert.Equal(new[] { "pos(2)" }, file.GetAnnotations(AnnotationType.Note, AnnotationOrder.ByDate, null).Select(x => x.Start));
                Assert.Empty(file.GetAnnotations(AnnotationType.Bookmark, AnnotationOrder.ByDate, null));

                // By date, highlights only; the direction (AnnotationOrder says descending, the
                // comparer sorts ascending) is not settled here.
                string[] highlights = file.GetAnnotations(AnnotationType.Highlight, AnnotationOrder.ByDate, null).Select(x => x.Start).ToArray();
                // By date the highlights are pos(1) (March 1), pos(3) (March 2) and pos(4) (March
                // 5). The pos(2) annotation, dated March 3, is the note and drops out of this
                // filter.
                string[] ascending = { "pos(1)", "pos(3)", "pos(4)" };
                Assert.True(highlights.SequenceEqual(ascending) || highlights.SequenceEqual(ascending.Reverse()), string.Join(",", highlights));

                // Saved again after sorting, every annotation and its date come back.
                file.Save();
                var reloaded = new AnnotationFile("stored.epub");
                reloaded.Load();
                // The starts are compared after OrderBy on their text, so the check holds whatever
                // order Save wrote them in.
                Assert.Equal(new[] { "pos(1)", "pos(2)", "pos(3)", "pos(4)" },
                    reloaded.GetAnnotations(null, AnnotationOrder.ByDate, null).Select(x => x.Start).OrderBy(x => x));
                // The stored text 2021-03-01T10:00:00 must load back as that same moment after the
                // second save.
                Assert.Equal(new DateTime(2021, 3, 1, 10, 0, 0), ByStart(reloaded, "pos(1)").Date);
                Assert.Equal("a note", ByStart(reloaded, "pos(2)").Content);

                // Removing the book deletes its file; the deleted file cannot be saved again.
                reloaded.Delete();
                Assert.False(File.Exists(Path.Combine(folder, "stored.epub.annot")));
                Assert.Throws<InvalidOperationException>(() => reloaded.Save());

                // A file that is not XML loads as no annotations.
                File.WriteAllText(Path.Combine(folder, "broken.epub.annot"), "not xml");
                var broken = new AnnotationFile("broken.epub");
                broken.Load();
                Assert.Empty(broken.GetAnnotations(null, AnnotationOrder.ByDate, null));
            });
        }

        /// <summary>A record in the layout ContentRecord.SaveFile writes.</summary>
        private static string WriteRecord(string folder, string privateData, string content = "href=\"file:///books/novel.epub\"", string lastRead = "")
        {
            string path = Path.Combine(folder, "novel.epub");
            File.WriteAllText(path + ".xml",
                "<contentRecord xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:de=\"http://ns.adobe.com/digitaleditions\" xmlns=\"http://ns.adobe.com/digitalpublishing\">" +
                "<addDate>2020-05-06T07:08:09.1234567Z</addDate><content " + content + "/>" +
                "<metadata><dc:identifier>urn:uuid:1</dc:identifier><dc:title>Novel</dc:title><dc:creator>Ann Author</dc:creator><dc:publisher>Test Press</dc:publisher></metadata>" +
                privateData + lastRead + "</contentRecord>");
            return path;
        }

        /// <summary>
        /// Private data of a record that has never been read: a page count of 12, zeroed timestamps
        /// and counters, and an empty first-time element. It also holds the original file name and
        /// ticks that the round trip checks.
        /// </summary>
        private const string c_freshPrivateData =
            "<privateData><de:totalPageCount>12</de:totalPageCount><de:timestampQueue>0|0|0|0|0/0</de:timestampQueue>" +
            "<de:tripwire>0</de:tripwire><de:timeSpent>0</de:timeSpent><de:firstTime></de:firstTime>" +
            "<de:originalFilename>/downloads/novel.epub</de:originalFilename><de:originalTimestamp>637243000000000000</de:originalTimestamp></privateData>";

        [Fact]
        public void LastReadPositionSeenSyncTimestampsAndFirstReadDateSurviveTheRecord()
        {
            string folder = TestBooks.NewFolder();
            string path = WriteRecord(folder, c_freshPrivateData);

            // As ReaderViewModel.SaveLastReadPosition / SaveFirstReadDate and CloudService after
            // an upload do, then the library item's save.
            var record = new ContentRecord(path);
            Assert.Null(record.LastRead);
            Assert.Null(record.PrivateData.FirstReadDate);
            // No date is passed for the last read position. The reload below expects a UTC date
            // within the last minute, so the program itself must set it.
            record.LastRead = new DocumentLastRead("pos(1234)", "7");
            record.PrivateData.TotalTimeSpent += 95;
            record.PrivateData.LastTripwirePercentage = 30;
            record.PrivateData.TimestampQueue.EnqueueTimestamp(1700000000123);
            // Milliseconds since the Unix epoch, taken just before SetFirstReadDate. This is the
            // lower bound for the first-read value checked below, and the upper bound allows one
            // minute more.
            long before = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            record.PrivateData.SetFirstReadDate();
            record.Save();

            var reloaded = new ContentRecord(path);
            Assert.Equal("Novel", reloaded.Title);
            Assert.Equal("Ann Author", reloaded.Metadata.Author);
            Assert.Equal(new Uri("file:///books/novel.epub"), reloaded.Uri);
            // The seven fractional digits of addDate are ticks, so .1234567 seconds is 1234567
            // ticks, and the loaded time must be UTC.
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc).AddTicks(1234567), reloaded.AddDate);
            Assert.Equal("pos(1234)", reloaded.LastRead.Bookmark);
            Assert.Equal("7", reloaded.LastRead.LastPageNumber);
            Assert.Equal(DateTimeKind.Utc, reloaded.LastRead.Date.Kind);
            Assert.InRange(reloaded.LastRead.Date, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
            Assert.Equal(12, reloaded.PrivateData.PageCount);
            Assert.Equal(95, reloaded.PrivateData.TotalTimeSpent);
            Assert.Equal(30, reloaded.PrivateData.LastTripwirePercentage);
            // IsTimestrampPresent is the program's own method name and is used as it stands.
            Assert.True(reloaded.PrivateData.TimestampQueue.IsTimestrampPresent(1700000000123));
            Assert.Equal("/downloads/novel.epub", reloaded.PrivateData.OriginalFilename);
            Assert.Equal(new DateTime(637243000000000000), reloaded.PrivateData.OriginalTimestamp);

            // The first-read date is set once and kept on later reads.
            long firstRead = reloaded.PrivateData.FirstReadDate.Value;
            Assert.InRange(firstRead, before, before + 60000);
            reloaded.PrivateData.SetFirstReadDate();
            Assert.Equal(firstRead, reloaded.PrivateData.FirstReadDate);
        }

        [Fact]
        public void RecordsThatCannotDescribeABookAreRejected()
        {
            string folder = TestBooks.NewFolder();
            // Each of the following makes the constructor throw InvalidDataException: no private
            // data, a page count that is not a number, a time spent that is not a number, a
            // content element with neither href nor filename, and a lastRead holding only a date
            // and a bookmark. Every case overwrites the same file, which works because each record
            // is loaded before the next one is written.
            Assert.Throws<InvalidDataException>(() => new ContentRecord(WriteRecord(folder, "")));
            Assert.Throws<InvalidDataException>(() => new ContentRecord(WriteRecord(folder, c_freshPrivateData.Replace(">12<", ">twelve<"))));
            Assert.Throws<InvalidDataException>(() => new ContentRecord(WriteRecord(folder, c_freshPrivateData.Replace("<de:timeSpent>0", "<de:timeSpent>x"))));
            Assert.Throws<InvalidDataException>(() => new ContentRecord(WriteRecord(folder, c_freshPrivateData, content: "")));
            Assert.Throws<InvalidDataException>(() => new ContentRecord(WriteRecord(folder, c_freshPrivateData,
                lastRead: "<lastRead><date>2020-01-01T00:00:00Z</date><bookmark>pos(1)</bookmark></lastRead>")));

            // A rooted file name stands for the book's address when there is no href.
            var byName = new ContentRecord(WriteRecord(folder, c_freshPrivateData, content: "filename=\"/books/other.epub\""));
            Assert.Equal("/books/other.epub", byName.Filename);
        }
    }
}
