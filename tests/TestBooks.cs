using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security;
using System.Text;

namespace Fennovan.JalsaVel.Tests
{
    /// <summary>
    /// Writes small books for the tests: an EPUB 2 (container, OPF, NCX, one XHTML file per
    /// chapter, optionally META-INF/rights.xml) and a plain uncompressed PDF, one page per text.
    /// </summary>
    public static class TestBooks
    {
        /// <summary>
        /// AppSettings builds each data folder from an App string the first time and then keeps it
        /// in a private field. This presets that kept folder with a fresh one (the branch the
        /// program takes on every later call), runs the test, and clears it afterwards.
        /// </summary>
        public static void WithAppSettingsFolder(string fieldName, Action<string> test)
        {
            FieldInfo field = typeof(Settings.AppSettings).GetField(fieldName, BindingFlags.NonPublic | BindingFlags.Static);
            if (field == null)
            {
                throw new MissingFieldException("AppSettings", fieldName);
            }
            string folder = NewFolder();
            field.SetValue(null, folder);
            try
            {
                test(folder);
            }
            finally
            {
                field.SetValue(null, null);
            }
        }

        /// <summary>A fresh empty folder under the temp folder.</summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "jalsavel-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes <c>book.epub</c> (or <c>protected.epub</c>) into <paramref name="folder"/> and
        /// returns its path. The NCX lists "Chapter N" for each chapter text.
        /// </summary>
        public static string WriteEpub(string folder, string title, string creator, string[] chapterTexts, bool protectedBook = false)
        {
            string path = Path.Combine(folder, protectedBook ? "protected.epub" : "book.epub");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // The mimetype entry comes first and is stored uncompressed.
                Add(zip, "mimetype", "application/epub+zip", CompressionLevel.NoCompression);
                Add(zip, "META-INF/container.xml",
                    "<?xml version=\"1.0\"?><container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\">" +
                    "<rootfiles><rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>");
                if (protectedBook)
                {
                    Add(zip, "META-INF/rights.xml",
                        "<?xml version=\"1.0\"?><adept:rights xmlns:adept=\"http://ns.adobe.com/adept\"><adept:licenseToken/></adept:rights>");
                }

                var manifest = new StringBuilder("<item id=\"ncx\" href=\"toc.ncx\" media-type=\"application/x-dtbncx+xml\"/>");
                var spine = new StringBuilder();
                var navPoints = new StringBuilder();
                for (int i = 0; i < chapterTexts.Length; i++)
                {
                    int n = i + 1;
                    manifest.Append($"<item id=\"ch{n}\" href=\"ch{n}.xhtml\" media-type=\"application/xhtml+xml\"/>");
                    spine.Append($"<itemref idref=\"ch{n}\"/>");
                    navPoints.Append($"<navPoint id=\"np{n}\" playOrder=\"{n}\"><navLabel><text>Chapter {n}</text></navLabel><content src=\"ch{n}.xhtml\"/></navPoint>");
                    Add(zip, $"OEBPS/ch{n}.xhtml",
                        "<?xml version=\"1.0\" encoding=\"utf-8\"?><html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>Chapter " + n +
                        "</title></head><body><p>" + Escape(chapterTexts[i]) + "</p></body></html>");
                }

                Add(zip, "OEBPS/content.opf",
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><package xmlns=\"http://www.idpf.org/2007/opf\" version=\"2.0\" unique-identifier=\"bookid\">" +
                    "<metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" +
                    "<dc:title>" + Escape(title) + "</dc:title><dc:creator>" + Escape(creator) + "</dc:creator>" +
                    "<dc:publisher>Test Press</dc:publisher><dc:identifier id=\"bookid\">urn:uuid:" + Guid.NewGuid() + "</dc:identifier>" +
                    "<dc:language>en</dc:language></metadata>" +
                    "<manifest>" + manifest + "</manifest><spine toc=\"ncx\">" + spine + "</spine></package>");
                Add(zip, "OEBPS/toc.ncx",
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?><ncx xmlns=\"http://www.daisy.org/z3986/2005/ncx/\" version=\"2005-1\">" +
                    "<head/><docTitle><text>" + Escape(title) + "</text></docTitle><navMap>" + navPoints + "</navMap></ncx>");
            }
            return path;
        }

        /// <summary>
        /// Writes <c>book.pdf</c> into <paramref name="folder"/>: an Info dictionary with the title
        /// and author, and one page per text shown in an uncompressed content stream.
        /// </summary>
        public static string WritePdf(string folder, string title, string author, string[] pageTexts)
        {
            string path = Path.Combine(folder, "book.pdf");
            var objects = new System.Collections.Generic.List<string>();
            int pageCount = pageTexts.Length;
            // 1 catalog, 2 pages, 3 font, 4 info, then page/content pairs.
            var kids = new StringBuilder();
            for (int i = 0; i < pageCount; i++)
            {
                kids.Append(5 + 2 * i).Append(" 0 R ");
            }
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            objects.Add("<< /Type /Pages /Kids [" + kids + "] /Count " + pageCount + " >>");
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
            objects.Add("<< /Title (" + PdfEscape(title) + ") /Author (" + PdfEscape(author) + ") >>");
            for (int i = 0; i < pageCount; i++)
            {
                string stream = "BT /F1 12 Tf 72 720 Td (" + PdfEscape(pageTexts[i]) + ") Tj ET";
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (6 + 2 * i) + " 0 R >>");
                objects.Add("<< /Length " + stream.Length + " >>\nstream\n" + stream + "\nendstream");
            }

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objects.Count];
            for (int i = 0; i < objects.Count; i++)
            {
                offsets[i] = pdf.Length;
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
            {
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R /Info 4 0 R >>\nstartxref\n")
               .Append(xref).Append("\n%%EOF\n");
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes(pdf.ToString()));
            return path;
        }

        private static void Add(ZipArchive zip, string name, string content, CompressionLevel level = CompressionLevel.Optimal)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name, level).Open(), new UTF8Encoding(false)))
            {
                writer.Write(content);
            }
        }

        private static string Escape(string text) => SecurityElement.Escape(text);

        private static string PdfEscape(string text) => text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
    }
}
