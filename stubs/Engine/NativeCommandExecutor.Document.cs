// Stand-in for the native reading/DRM engine, which cannot be had: this is not the engine itself.
// Documents: the book's text, metadata, pages, TOC and locations, read from the user's own file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Fennovan.JalsaVel.Interop
{
    internal partial class NativeCommandExecutor
    {
        #region Book model
        /// <summary>
        /// Characters per page; pages also start at every EPUB spine item.
        /// </summary>
        private const int c_charsPerPage = 1600;
        private const string c_noValidLicenseError = "E_ADEPT_NO_VALID_LICENSE";
        private const string c_userNotActivatedError = "E_ADEPT_CORE_USER_NOT_ACTIVATED";
        private const int c_loadStateComplete = 2;
        private const int c_loadStateError = 3;

        private static readonly Regex s_tokenRegex = new Regex("<!--.*?-->|<[^>]*>|[^<]+", RegexOptions.Singleline);
        private static readonly Regex s_tagRegex = new Regex(@"^<\s*(/?)\s*([A-Za-z0-9:_-]+)");
        private static readonly Regex s_attributeRegex = new Regex(@"([A-Za-z_:][-A-Za-z0-9_:.]*)\s*=\s*(?:""([^""]*)""|'([^']*)')");
        private static readonly Regex s_whitespaceRegex = new Regex(@"\s+");
        private static readonly Regex s_bookmarkRegex = new Regex(@"^pos\((\d+)\)$");
        private static readonly HashSet<string> s_blockTags = new HashSet<string>
        {
            "p", "div", "br", "h1", "h2", "h3", "h4", "h5", "h6", "li", "tr", "td", "th", "blockquote",
            "section", "article", "pre", "dt", "dd", "table", "ul", "ol", "hr", "figure", "figcaption", "body"
        };

        private sealed class Book
        {
            public string Url;
            public string FilePath;
            public readonly Dictionary<string, string> Metadata = new Dictionary<string, string>();
            public readonly StringBuilder Text = new StringBuilder();
            public readonly List<int> PageStarts = new List<int>();
            public readonly Dictionary<string, int> Anchors = new Dictionary<string, int>();
            public readonly List<KeyValuePair<int, string>> Images = new List<KeyValuePair<int, string>>();
            public readonly List<string> Errors = new List<string>();
            public readonly TocNode Toc = new TocNode();
            public bool RightToLeft;
            public IntPtr License;
            public ErrorCallback Error;
            /// <summary>
            /// The user a protected book's rights.xml names, or null.
            /// </summary>
            public string RightsUser;

            public int PageOf(int offset)
            {
                int page = PageStarts.BinarySearch(offset);
                return page >= 0 ? page : Math.Max(~page - 1, 0);
            }

            public int PageEnd(int page)
            {
                return page + 1 < PageStarts.Count ? PageStarts[page + 1] : Text.Length;
            }

            public int Clamp(int offset)
            {
                return Math.Max(0, Math.Min(offset, Text.Length));
            }
        }

        private sealed class TocNode
        {
            public Book Book;
            public string Title = string.Empty;
            public int Offset;
            public readonly List<TocNode> Children = new List<TocNode>();
        }

        private sealed class BookLocation
        {
            public Book Book;
            public int Offset;
            public int References = 1;
        }

        private sealed class TextIterator
        {
            public Book Book;
            public int Offset;
        }
        #endregion

        #region Loading
        public IntPtr CreateDocument(string uri, string mimeType, LoadStateCallback loadState, ErrorCallback error,
            PasswordRequiredCallback passwordRequired, ErrorListChangeCallback errorListChange, out bool loadThrewException)
        {
            loadThrewException = false;
            Book book = new Book
            {
                Url = uri,
                FilePath = new Uri(uri).LocalPath,
                Error = error
            };
            bool isProtected;
            try
            {
                byte[] data = File.ReadAllBytes(book.FilePath);
                isProtected = data.Length >= 4 && Encoding.ASCII.GetString(data, 0, 4) == "%PDF"
                    ? ReadPdf(book, data)
                    : ReadEpub(book, data);
            }
            catch (Exception)
            {
                loadThrewException = true;
                return IntPtr.Zero;
            }

            IntPtr document = AddObject(book);
            if (isProtected)
            {
                // A book for a user this computer has not activated asks for that account first;
                // otherwise it has no licence the stand-in could honour.
                string licenseError = !string.IsNullOrEmpty(book.RightsUser) && !ReadActivations().Any(a => a.UserId == book.RightsUser)
                    ? c_userNotActivatedError
                    : c_noValidLicenseError;
                book.Errors.Add(licenseError);
                ReportDocumentError(book, document, licenseError);
                loadState(c_loadStateError);
                return document;
            }

            book.License = AddObject(new LicenseEntry());
            loadState(c_loadStateComplete);
            return document;
        }

        private static void ReportDocumentError(Book book, IntPtr document, string message)
        {
            IntPtr errorPtr = Marshal.StringToHGlobalAnsi(message);
            try
            {
                book.Error(errorPtr, document);
            }
            finally
            {
                Marshal.FreeHGlobal(errorPtr);
            }
        }

        /// <summary>
        /// Reads an EPUB; returns true when it is protected (holds META-INF/rights.xml), keeping the
        /// user that file names.
        /// </summary>
        private static bool ReadEpub(Book book, byte[] data)
        {
            using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
            {
                if (zip.GetEntry("META-INF/rights.xml") != null)
                {
                    XElement user = LoadXml(zip, "META-INF/rights.xml").Descendants().FirstOrDefault(e => e.Name.LocalName == "user");
                    book.RightsUser = user != null ? user.Value.Trim() : null;
                    return true;
                }

                XDocument container = LoadXml(zip, "META-INF/container.xml");
                string opfPath = container.Descendants().First(e => e.Name.LocalName == "rootfile").Attribute("full-path").Value;
                XDocument opf = LoadXml(zip, opfPath);

                XElement metadata = opf.Descendants().FirstOrDefault(e => e.Name.LocalName == "metadata");
                if (metadata != null)
                {
                    XAttribute uniqueId = opf.Root.Attribute("unique-identifier");
                    foreach (string key in new[] { "title", "creator", "publisher", "identifier" })
                    {
                        var elements = metadata.Elements().Where(e => e.Name.LocalName == key && !string.IsNullOrWhiteSpace(e.Value)).ToList();
                        XElement element = elements.FirstOrDefault(e => key == "identifier" && uniqueId != null &&
                            (string)e.Attribute("id") == uniqueId.Value) ?? elements.FirstOrDefault();
                        if (element != null)
                        {
                            book.Metadata["DC." + key] = element.Value.Trim();
                        }
                    }
                }

                var manifest = opf.Descendants().Where(e => e.Name.LocalName == "item").ToList();
                XElement spine = opf.Descendants().First(e => e.Name.LocalName == "spine");
                book.RightToLeft = (string)spine.Attribute("page-progression-direction") == "rtl";

                Dictionary<string, int> itemStarts = new Dictionary<string, int>();
                foreach (XElement itemRef in spine.Elements().Where(e => e.Name.LocalName == "itemref"))
                {
                    XElement item = manifest.FirstOrDefault(e => (string)e.Attribute("id") == (string)itemRef.Attribute("idref"));
                    if (item == null)
                    {
                        continue;
                    }
                    string path = ResolvePath(opfPath, (string)item.Attribute("href"));
                    ZipArchiveEntry entry = zip.GetEntry(path);
                    if (entry == null)
                    {
                        continue;
                    }
                    itemStarts[path] = book.Text.Length;
                    using (StreamReader reader = new StreamReader(entry.Open()))
                    {
                        AppendItemText(book, path, reader.ReadToEnd());
                    }
                }
                if (book.PageStarts.Count == 0)
                {
                    book.PageStarts.Add(0);
                }

                // The TOC comes from the NCX when there is one, otherwise from the EPUB 3 nav.
                XElement ncx = manifest.FirstOrDefault(e => (string)e.Attribute("id") == (string)spine.Attribute("toc"))
                    ?? manifest.FirstOrDefault(e => (string)e.Attribute("media-type") == "application/x-dtbncx+xml");
                XElement nav = manifest.FirstOrDefault(e => ((string)e.Attribute("properties") ?? string.Empty).Split(' ').Contains("nav"));
                try
                {
                    if (ncx != null)
                    {
                        string ncxPath = ResolvePath(opfPath, (string)ncx.Attribute("href"));
                        XElement navMap = LoadXml(zip, ncxPath).Descendants().First(e => e.Name.LocalName == "navMap");
                        ReadNcxPoints(book, itemStarts, ncxPath, navMap, book.Toc);
                    }
                    else if (nav != null)
                    {
                        string navPath = ResolvePath(opfPath, (string)nav.Attribute("href"));
                        var navs = LoadXml(zip, navPath).Descendants().Where(e => e.Name.LocalName == "nav").ToList();
                        XElement tocNav = navs.FirstOrDefault(e => e.Attributes().Any(a => a.Name.LocalName == "type" && a.Value == "toc")) ?? navs.FirstOrDefault();
                        XElement list = tocNav == null ? null : tocNav.Descendants().FirstOrDefault(e => e.Name.LocalName == "ol");
                        if (list != null)
                        {
                            ReadNavList(book, itemStarts, navPath, list, book.Toc);
                        }
                    }
                }
                catch (Exception)
                {
                    // A TOC that cannot be read leaves the book without one.
                    book.Toc.Children.Clear();
                }
            }
            return false;
        }

        private static XDocument LoadXml(ZipArchive zip, string path)
        {
            XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (Stream stream = zip.GetEntry(path).Open())
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                return XDocument.Load(reader);
            }
        }

        /// <summary>
        /// Resolves an href against the zip path of the file holding it, e.g. "../img/a.jpg" from
        /// "OEBPS/text/c1.xhtml" gives "OEBPS/img/a.jpg". The fragment, if any, is kept.
        /// </summary>
        private static string ResolvePath(string baseFile, string href)
        {
            string fragment = string.Empty;
            int hash = href.IndexOf('#');
            if (hash >= 0)
            {
                fragment = href.Substring(hash);
                href = href.Substring(0, hash);
            }
            if (href.Length == 0)
            {
                return baseFile + fragment;
            }
            List<string> parts = new List<string>();
            foreach (string part in (baseFile.Substring(0, baseFile.LastIndexOf('/') + 1) + Uri.UnescapeDataString(href)).Split('/'))
            {
                if (part == "..")
                {
                    if (parts.Count > 0)
                    {
                        parts.RemoveAt(parts.Count - 1);
                    }
                }
                else if (part.Length > 0 && part != ".")
                {
                    parts.Add(part);
                }
            }
            return string.Join("/", parts) + fragment;
        }

        /// <summary>
        /// Appends one XHTML spine item: tags stripped, whitespace collapsed, a line break for each
        /// block element; ids and images are recorded at their text offsets. Every item adds at
        /// least one character, so each starts its own page.
        /// </summary>
        private static void AppendItemText(Book book, string path, string html)
        {
            StringBuilder text = book.Text;
            int itemStart = text.Length;
            string skippedTag = null;
            foreach (Match token in s_tokenRegex.Matches(html))
            {
                string value = token.Value;
                if (value[0] != '<')
                {
                    if (skippedTag == null)
                    {
                        string part = s_whitespaceRegex.Replace(WebUtility.HtmlDecode(value), " ");
                        if (part.StartsWith(" ") && (text.Length == itemStart || text[text.Length - 1] == ' ' || text[text.Length - 1] == '\n'))
                        {
                            part = part.Substring(1);
                        }
                        text.Append(part);
                    }
                    continue;
                }

                Match tag = s_tagRegex.Match(value);
                if (!tag.Success)
                {
                    continue;
                }
                bool closing = tag.Groups[1].Length > 0;
                string name = tag.Groups[2].Value.ToLowerInvariant();
                name = name.Substring(name.IndexOf(':') + 1);
                if (skippedTag != null)
                {
                    if (closing && name == skippedTag)
                    {
                        skippedTag = null;
                    }
                    continue;
                }
                if (!closing && (name == "head" || name == "script" || name == "style") && !value.EndsWith("/>"))
                {
                    skippedTag = name;
                    continue;
                }
                if (s_blockTags.Contains(name))
                {
                    AppendLineBreak(text, itemStart);
                }
                if (closing)
                {
                    continue;
                }
                foreach (Match attribute in s_attributeRegex.Matches(value))
                {
                    string attributeName = attribute.Groups[1].Value;
                    string attributeValue = WebUtility.HtmlDecode(attribute.Groups[2].Success ? attribute.Groups[2].Value : attribute.Groups[3].Value);
                    if (attributeName == "id")
                    {
                        book.Anchors[path + "#" + attributeValue] = text.Length;
                    }
                    else if ((name == "img" && attributeName == "src") || (name == "image" && (attributeName == "href" || attributeName == "xlink:href")))
                    {
                        book.Images.Add(new KeyValuePair<int, string>(text.Length, ResolvePath(path, attributeValue)));
                    }
                }
            }
            AppendLineBreak(text, itemStart);
            if (text.Length == itemStart)
            {
                text.Append('\n');
            }
            for (int start = itemStart; start < text.Length; start += c_charsPerPage)
            {
                book.PageStarts.Add(start);
            }
        }

        private static void AppendLineBreak(StringBuilder text, int itemStart)
        {
            if (text.Length > itemStart && text[text.Length - 1] == ' ')
            {
                text.Length--;
            }
            if (text.Length > itemStart && text[text.Length - 1] != '\n')
            {
                text.Append('\n');
            }
        }

        private static int FindTarget(Book book, Dictionary<string, int> itemStarts, string target)
        {
            int offset;
            if (book.Anchors.TryGetValue(target, out offset))
            {
                return book.Clamp(offset);
            }
            int hash = target.IndexOf('#');
            return itemStarts.TryGetValue(hash >= 0 ? target.Substring(0, hash) : target, out offset) ? offset : 0;
        }

        private static void ReadNcxPoints(Book book, Dictionary<string, int> itemStarts, string ncxPath, XElement parent, TocNode parentNode)
        {
            foreach (XElement point in parent.Elements().Where(e => e.Name.LocalName == "navPoint"))
            {
                XElement label = point.Descendants().FirstOrDefault(e => e.Name.LocalName == "text");
                XElement content = point.Elements().FirstOrDefault(e => e.Name.LocalName == "content");
                TocNode node = new TocNode
                {
                    Book = book,
                    Title = label == null ? string.Empty : s_whitespaceRegex.Replace(label.Value, " ").Trim(),
                    Offset = content == null ? 0 : FindTarget(book, itemStarts, ResolvePath(ncxPath, (string)content.Attribute("src")))
                };
                parentNode.Children.Add(node);
                ReadNcxPoints(book, itemStarts, ncxPath, point, node);
            }
        }

        private static void ReadNavList(Book book, Dictionary<string, int> itemStarts, string navPath, XElement list, TocNode parentNode)
        {
            foreach (XElement item in list.Elements().Where(e => e.Name.LocalName == "li"))
            {
                XElement label = item.Elements().FirstOrDefault(e => e.Name.LocalName == "a" || e.Name.LocalName == "span");
                string href = label == null ? null : (string)label.Attribute("href");
                TocNode node = new TocNode
                {
                    Book = book,
                    Title = label == null ? string.Empty : s_whitespaceRegex.Replace(label.Value, " ").Trim(),
                    Offset = href == null ? 0 : FindTarget(book, itemStarts, ResolvePath(navPath, href))
                };
                parentNode.Children.Add(node);
                XElement children = item.Elements().FirstOrDefault(e => e.Name.LocalName == "ol");
                if (children != null)
                {
                    ReadNavList(book, itemStarts, navPath, children, node);
                }
            }
        }

        /// <summary>
        /// Reads what a PDF holds as plain text: the Info title and author, the page objects, and
        /// the strings shown in uncompressed content streams. Pages split that text evenly.
        /// </summary>
        private static bool ReadPdf(Book book, byte[] data)
        {
            string raw = Encoding.GetEncoding(28591).GetString(data);
            foreach (var key in new[] { new[] { "Title", "DC.title" }, new[] { "Author", "DC.creator" } })
            {
                Match match = Regex.Match(raw, @"/" + key[0] + @"\s*\(((?:\\.|[^\\)])*)\)", RegexOptions.Singleline);
                if (match.Success && PdfString(match.Groups[1].Value).Trim().Length > 0)
                {
                    book.Metadata[key[1]] = PdfString(match.Groups[1].Value).Trim();
                }
            }

            foreach (Match block in Regex.Matches(raw, @"(?<![A-Za-z])BT\s(.*?)\sET(?![A-Za-z])", RegexOptions.Singleline))
            {
                StringBuilder line = new StringBuilder();
                foreach (Match show in Regex.Matches(block.Groups[1].Value, @"\(((?:\\.|[^\\)])*)\)\s*(?:Tj|')|\[((?:\\.|[^\]])*)\]\s*TJ", RegexOptions.Singleline))
                {
                    if (show.Groups[1].Success)
                    {
                        line.Append(' ').Append(PdfString(show.Groups[1].Value));
                    }
                    else
                    {
                        foreach (Match part in Regex.Matches(show.Groups[2].Value, @"\(((?:\\.|[^\\)])*)\)", RegexOptions.Singleline))
                        {
                            line.Append(PdfString(part.Groups[1].Value));
                        }
                    }
                }
                string lineText = s_whitespaceRegex.Replace(line.ToString(), " ").Trim();
                if (lineText.Length > 0)
                {
                    book.Text.Append(lineText).Append('\n');
                }
            }

            int pageCount = Math.Max(1, Regex.Matches(raw, @"/Type\s*/Page(?![A-Za-z])").Count);
            while (book.Text.Length < pageCount)
            {
                book.Text.Append('\n');
            }
            for (int page = 0; page < pageCount; page++)
            {
                book.PageStarts.Add((int)((long)page * book.Text.Length / pageCount));
            }
            return false;
        }

        private static string PdfString(string literal)
        {
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < literal.Length; i++)
            {
                char c = literal[i];
                if (c != '\\' || i + 1 >= literal.Length)
                {
                    result.Append(c);
                    continue;
                }
                c = literal[++i];
                int octalLength = 0;
                while (octalLength < 3 && i + octalLength < literal.Length && literal[i + octalLength] >= '0' && literal[i + octalLength] <= '7')
                {
                    octalLength++;
                }
                if (octalLength > 0)
                {
                    result.Append((char)Convert.ToInt32(literal.Substring(i, octalLength), 8));
                    i += octalLength - 1;
                }
                else if (c == 'n' || c == 'r' || c == 't')
                {
                    result.Append(' ');
                }
                else if (c != '\r' && c != '\n')
                {
                    result.Append(c);
                }
            }
            string value = result.ToString();
            if (value.StartsWith("\u00FE\u00FF"))
            {
                byte[] bytes = Encoding.GetEncoding(28591).GetBytes(value.Substring(2));
                value = Encoding.BigEndianUnicode.GetString(bytes);
            }
            return value;
        }

        public void DisposeDocument(IntPtr document)
        {
            Book book;
            lock (m_objects)
            {
                object value;
                m_objects.TryGetValue(document, out value);
                book = value as Book;
            }
            if (book != null)
            {
                RemoveObject(book.License);
                RemoveObject(document);
            }
        }

        /// <summary>
        /// The stand-in asks for no passwords, so there is nothing to set.
        /// </summary>
        public void SetDocumentPassword(IntPtr document, string password)
        {
        }

        public void UpdateErrorList(IntPtr document)
        {
        }

        public int GetNumErrors(IntPtr document)
        {
            return GetObject<Book>(document).Errors.Count;
        }

        /// <summary>
        /// Errors count back from the latest: index 0 is the last one reported.
        /// </summary>
        private static string GetError(Book book, int index)
        {
            return book.Errors[book.Errors.Count - 1 - index];
        }

        public int GetErrorAtSize(IntPtr document, int index)
        {
            return GetError(GetObject<Book>(document), index).Length;
        }

        public void GetErrorAt(IntPtr document, int index, StringBuilder error, int capacity)
        {
            FillBuffer(error, capacity, GetError(GetObject<Book>(document), index));
        }
        #endregion

        #region Document information
        public int GetMetadataSize(IntPtr document, string name)
        {
            string value;
            return GetObject<Book>(document).Metadata.TryGetValue(name, out value) ? value.Length : 0;
        }

        public void GetMetadata(IntPtr document, string name, StringBuilder value, int capacity)
        {
            string metadata;
            GetObject<Book>(document).Metadata.TryGetValue(name, out metadata);
            FillBuffer(value, capacity, metadata);
        }

        public int GetDocUrlSize(IntPtr document)
        {
            return GetObject<Book>(document).Url.Length;
        }

        public void GetDocUrl(IntPtr document, StringBuilder url, int capacity)
        {
            FillBuffer(url, capacity, GetObject<Book>(document).Url);
        }

        /// <summary>
        /// Returns the bytes of a file inside the EPUB, or null when there is none.
        /// </summary>
        public byte[] GetStreamData(IntPtr document, string path)
        {
            Book book = GetObject<Book>(document);
            using (ZipArchive zip = new ZipArchive(File.OpenRead(book.FilePath), ZipArchiveMode.Read))
            {
                ZipArchiveEntry entry = zip.GetEntry(path);
                if (entry == null)
                {
                    return null;
                }
                using (Stream stream = entry.Open())
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }

        public bool IsSpineRightToLeft(IntPtr document)
        {
            return GetObject<Book>(document).RightToLeft;
        }

        public int GetPageCount(IntPtr document)
        {
            return GetObject<Book>(document).PageStarts.Count;
        }
        #endregion

        #region TOC
        public IntPtr GetTOCRoot(IntPtr document)
        {
            return AddObject(GetObject<Book>(document).Toc);
        }

        public int GetTOCItemChildrenCount(IntPtr tocItem)
        {
            return GetObject<TocNode>(tocItem).Children.Count;
        }

        public IntPtr GetTOCChildAtIndex(IntPtr tocItem, int index)
        {
            return AddObject(GetObject<TocNode>(tocItem).Children[index]);
        }

        public int GetTOCTitleSize(IntPtr tocItem)
        {
            return GetObject<TocNode>(tocItem).Title.Length;
        }

        public void GetTOCTitle(IntPtr tocItem, StringBuilder title, int capacity)
        {
            FillBuffer(title, capacity, GetObject<TocNode>(tocItem).Title);
        }

        public IntPtr GetTOCLocation(IntPtr tocItem)
        {
            TocNode node = GetObject<TocNode>(tocItem);
            return NewLocation(node.Book, node.Offset);
        }

        public void DisposeTOCItem(IntPtr tocItem)
        {
            RemoveObject(tocItem);
        }
        #endregion

        #region Locations
        /// <summary>
        /// Makes a location handle holding one reference.
        /// </summary>
        private IntPtr NewLocation(Book book, int offset)
        {
            return AddObject(new BookLocation { Book = book, Offset = book.Clamp(offset) });
        }

        public void AddRefLocation(IntPtr location)
        {
            GetObject<BookLocation>(location).References++;
        }

        public void ReleaseLocation(IntPtr location)
        {
            lock (m_objects)
            {
                object value;
                BookLocation bookLocation = m_objects.TryGetValue(location, out value) ? value as BookLocation : null;
                if (bookLocation != null && --bookLocation.References <= 0)
                {
                    m_objects.Remove(location);
                }
            }
        }

        public Location GetBeginning(IntPtr document)
        {
            return new Location(NewLocation(GetObject<Book>(document), 0));
        }

        public Location GetEnd(IntPtr document)
        {
            Book book = GetObject<Book>(document);
            return new Location(NewLocation(book, book.Text.Length));
        }

        /// <summary>
        /// Bookmarks are "pos(N)", N being the offset into the book's text; a bookmark in any other
        /// form gives the beginning of the book.
        /// </summary>
        public Location GetLocationFromBookmark(IntPtr document, string bookmark)
        {
            Match match = s_bookmarkRegex.Match(bookmark ?? string.Empty);
            int offset;
            if (!match.Success || !int.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out offset))
            {
                offset = 0;
            }
            return new Location(NewLocation(GetObject<Book>(document), offset));
        }

        /// <summary>
        /// Throws the insufficient-buffer COMException when the bookmark does not fit, as
        /// Location.ToString expects.
        /// </summary>
        public void GetBookmarkLocation(IntPtr location, StringBuilder bookmark, int capacity)
        {
            string value = string.Format(CultureInfo.InvariantCulture, "pos({0})", GetObject<BookLocation>(location).Offset);
            if (value.Length >= capacity)
            {
                throw new COMException("The bookmark does not fit in the buffer.", c_insufficientBuffer);
            }
            FillBuffer(bookmark, capacity, value);
        }

        /// <summary>
        /// The stand-in's CFI is its bookmark.
        /// </summary>
        public void GetCfiLocation(IntPtr location, StringBuilder cfi, int capacity)
        {
            GetBookmarkLocation(location, cfi, capacity);
        }

        public int CompareLocations(IntPtr first, IntPtr second)
        {
            return GetObject<BookLocation>(first).Offset.CompareTo(GetObject<BookLocation>(second).Offset);
        }

        public int GetPagePositionFromLocation(IntPtr location)
        {
            BookLocation bookLocation = GetObject<BookLocation>(location);
            return bookLocation.Book.PageOf(bookLocation.Offset);
        }
        #endregion

        #region Text, search and iterators
        public int GetTextSize(IntPtr document, IntPtr beginning, IntPtr end)
        {
            return GetText(beginning, end).Length;
        }

        public void GetText(IntPtr document, IntPtr beginning, IntPtr end, StringBuilder text, int capacity)
        {
            FillBuffer(text, capacity, GetText(beginning, end));
        }

        private string GetText(IntPtr beginning, IntPtr end)
        {
            BookLocation first = GetObject<BookLocation>(beginning);
            int last = GetObject<BookLocation>(end).Offset;
            return last > first.Offset ? first.Book.Text.ToString(first.Offset, last - first.Offset) : string.Empty;
        }

        /// <summary>
        /// Finds the text between two locations; only MatchCase and Back change the search.
        /// </summary>
        public bool FindText(IntPtr document, IntPtr beginning, IntPtr end, SearchFlags flags, string text, out Range range)
        {
            range = null;
            Book book = GetObject<Book>(document);
            int start = GetObject<BookLocation>(beginning).Offset;
            int stop = GetObject<BookLocation>(end).Offset;
            if (string.IsNullOrEmpty(text) || stop - start < text.Length)
            {
                return false;
            }
            string scope = book.Text.ToString(start, stop - start);
            StringComparison comparison = (flags & SearchFlags.MatchCase) != 0 ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            int found = (flags & SearchFlags.Back) != 0 ? scope.LastIndexOf(text, comparison) : scope.IndexOf(text, comparison);
            if (found < 0)
            {
                return false;
            }
            range = new Range(new Location(NewLocation(book, start + found)), new Location(NewLocation(book, start + found + text.Length)));
            return true;
        }

        public IntPtr GetContentIterator(IntPtr document, IntPtr location)
        {
            return AddObject(new TextIterator { Book = GetObject<Book>(document), Offset = GetObject<BookLocation>(location).Offset });
        }

        private static bool IsWordCharacter(char c)
        {
            return !char.IsWhiteSpace(c) && !char.IsPunctuation(c) && !char.IsSymbol(c);
        }

        /// <summary>
        /// Moves to the end of the next word.
        /// </summary>
        public void MoveIteratorToNext(IntPtr iterator)
        {
            TextIterator textIterator = GetObject<TextIterator>(iterator);
            StringBuilder text = textIterator.Book.Text;
            int offset = textIterator.Offset;
            while (offset < text.Length && !IsWordCharacter(text[offset]))
            {
                offset++;
            }
            while (offset < text.Length && IsWordCharacter(text[offset]))
            {
                offset++;
            }
            textIterator.Offset = offset;
        }

        /// <summary>
        /// Moves to the beginning of the previous word.
        /// </summary>
        public void MoveIteratorToPrevious(IntPtr iterator)
        {
            TextIterator textIterator = GetObject<TextIterator>(iterator);
            StringBuilder text = textIterator.Book.Text;
            int offset = textIterator.Offset;
            while (offset > 0 && !IsWordCharacter(text[offset - 1]))
            {
                offset--;
            }
            while (offset > 0 && IsWordCharacter(text[offset - 1]))
            {
                offset--;
            }
            textIterator.Offset = offset;
        }

        public IntPtr GetLocationOnIterator(IntPtr iterator)
        {
            TextIterator textIterator = GetObject<TextIterator>(iterator);
            return NewLocation(textIterator.Book, textIterator.Offset);
        }

        public void ReleaseContentIterator(IntPtr iterator)
        {
            RemoveObject(iterator);
        }
        #endregion
    }
}
