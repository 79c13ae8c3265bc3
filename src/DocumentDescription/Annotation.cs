/*
 * Holds one annotation: its start and end bookmarks, the excerpt, the note text and two
 * timestamps. It is built either from a new selection or from an XML element, and GetXElement
 * writes the same layout the parsing constructor reads. Type is not stored; it is worked out from
 * which text fields are non-empty. The index stays -1 until UpdateIndex draws one from an
 * AnnotationFile, which later uses it to find the annotation for deletion. Dispose releases the
 * attached Range, so whoever removes an annotation must dispose it.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// This class manages a description of an annotation, which resides within an AnnotationDescription.
    /// </summary>
    public class Annotation : IDisposable
    {
        #region Public properties

        /// <summary>
        /// The date the annotation XML element was created.
        /// </summary>
        public DateTime? Date
        {
            get { return m_date; }
        }

        /// <summary>
        /// The bookmark location for the beginning of an annotation.
        /// </summary>
        public string Start
        {
            get { return m_start; }
        }

        /// <summary>
        /// The bookmark location for the end of an annotation.
        /// </summary>
        public string End
        {
            get { return m_end; }
        }

        /// <summary>
        /// An excerpt of the text associated with an annotation.
        /// </summary>
        public string Excerpt
        {
            get { return m_excerpt; }
        }

        /// <summary>
        /// The user added annotation content, if any.
        /// </summary>
        public string Content
        {
            get { return m_content; }
        }

        /// <summary>
        /// The date that the annotation content was last edited.
        /// </summary>
        public DateTime? ContentDate
        {
            // Set only by the parsing constructor and by UpdateContent. It stays null when the
            // note was never edited, or when the stored content date is missing or cannot be
            // parsed.
            get;
            private set;
        }

        /// <summary>
        /// Checks run in order: Note, then Highlight, then Bookmark. A note on a highlighted
        /// passage has both an excerpt and content, so it reports Note. Null and empty strings are
        /// treated alike.
        /// </summary>
        public AnnotationType Type
        {
            get
            {
                // If there is content consider our annotation a content annotation
                if (!String.IsNullOrEmpty(m_content))
                    return AnnotationType.Note;
                
                // If the range is marked and there is not content, then we have a highlight annotation
                if (!String.IsNullOrEmpty(m_excerpt))
                    return AnnotationType.Highlight;

                // Else it is a bookmark
                return AnnotationType.Bookmark;
            }
        }

        /// <summary>
        /// Stays -1 until UpdateIndex runs. The value is unique only among annotations numbered by
        /// the same AnnotationFile, because that file's own counter supplies it.
        /// </summary>
        public int Index
        {
            get { return m_annotationIndex; }
        }

        /// <summary>
        /// Set by the selection constructor or by AnnotationFile.HighlightAnnotations, and disposed
        /// by Dispose. The XML constructor leaves it null.
        /// </summary>
        public Range CurrentRange { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The creation date is the current time in UTC. Content is left null, so Type reports
        /// Highlight when the excerpt is non-empty and Bookmark otherwise.
        /// </summary>
        public Annotation(string start, string end, string excerpt, Range range)
        {
            m_date = DateTime.Now.ToUniversalTime();
            m_start = start;
            m_end = end;
            m_excerpt = excerpt;
            CurrentRange = range;
        }

        /// <summary>
        /// Expects annotation &gt; target &gt; fragment with a required start attribute, an
        /// optional end attribute and an optional text element. A sibling content element may hold
        /// a date and text. A missing target, fragment or start throws InvalidDataException; every
        /// other missing part falls back to an empty string or null.
        /// </summary>
        public Annotation(XElement element)
        {
            XElement targetElement = element.Element(DocumentXmlNamespaces.AnnotationsNamespace + c_targetName);
            if (targetElement == null)
            {
                throw new InvalidDataException(String.Format(
                    "The \"{0}\" element must be present in the \"{1}\" element.",
                    c_targetName,
                    c_rootName));
            }

            XElement fragmentElement = targetElement.Element(DocumentXmlNamespaces.AnnotationsNamespace +
                                                             c_fragmentName);
            if (fragmentElement == null)
            {
                throw new InvalidDataException(String.Format(
                    "The \"{0}\" element must be present in the \"{1}\" element.",
                    c_fragmentName,
                    c_rootName));
            }

            XAttribute startAttribute = fragmentElement.Attribute(c_startName);
            if (startAttribute == null)
            {
                throw new InvalidDataException(String.Format(
                    "The \"{0}\" attribute must be present in the \"{1}\" element.",
                    c_startName,
                    c_rootName));
            }

            string start = startAttribute.Value;

            // A missing end stays an empty string, which HighlightAnnotations reads as "no range
            // to highlight".
            string end = "";
            XAttribute endAttribute = fragmentElement.Attribute(c_endName);
            if (endAttribute != null)
                end = endAttribute.Value;

            string excerpt = "";
            XElement excerptElement =
                fragmentElement.Element(DocumentXmlNamespaces.AnnotationsNamespace + c_textName);
            if (excerptElement != null)
                excerpt = excerptElement.Value;

            // The content date is read only from inside the content element, so ContentDate ends
            // up null when there is no content element.
            XElement contentDateElement = null;
            string content = "";
            XElement contentElement = element.Element(DocumentXmlNamespaces.AnnotationsNamespace + c_contentName);
            if (contentElement != null)
            {
                contentDateElement = contentElement.Element(DocumentXmlNamespaces.DublinCodeNamespace + c_dateName);

                XElement contentTextElement =
                    contentElement.Element(DocumentXmlNamespaces.AnnotationsNamespace + c_textName);
                if (contentTextElement != null)
                    content = contentTextElement.Value;
            }

            // Element() returns null when the date is absent, and ConvertValueToDateTime turns
            // that into a null Date instead of throwing.
            m_date = ConvertValueToDateTime(element.Element(DocumentXmlNamespaces.DublinCodeNamespace + c_dateName));
            m_start = start;
            m_end = end;
            m_excerpt = excerpt;
            m_content = content;
            ContentDate = ConvertValueToDateTime(contentDateElement);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Replaces the note text and stamps ContentDate in UTC. Non-empty content turns Type into
        /// Note; empty content makes it fall back to Highlight or Bookmark.
        /// </summary>
        public void UpdateContent(string content)
        {
            m_content = content;
            ContentDate = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Every call takes a fresh number from the file's counter, so calling it twice changes the
        /// index. AddAnnotation and Load each call it once per annotation.
        /// </summary>
        public void UpdateIndex(AnnotationFile annotationFile)
        {
            m_annotationIndex = annotationFile.RequestNextAnnotationIndex();
        }

        /// <summary>
        /// The display name of the annotation.
        /// </summary>
        public string GetName(ViewModelDoc viewModelDoc)
        {
            // If the annotation is a highlight then the name will be the highlighted text
            if (!String.IsNullOrEmpty(Excerpt))
                return Excerpt;

            // Reached only when there is no excerpt. For example, a start bookmark on zero-based
            // page 0 with a Date set gives "Page 1 - " followed by the date in the current
            // culture's default format.
            string name = String.Format("Page {0}", GetHumanReadablePageNumber(viewModelDoc));

            // Otherwise the name is the page number and date (for a bookmark or note annotation)
            if (Date != null)
            {
                name += String.Format(" - {0}",
                                      Date.ToString());
            }
            return name;
        }

        /// <summary>
        /// The page number from the view model is fractional. It is rounded with Math.Round's
        /// default to-even rule, then shifted by one: 4.6 becomes 5 and gives "6", while 2.5
        /// becomes 2 and gives "3".
        /// </summary>
        public string GetHumanReadablePageNumber(ViewModelDoc viewModelDoc)
        {
            // We need to add 1 because pages are zero indexed
            return ((int) Math.Round(viewModelDoc.GetPageNumberFromBookmark(Start)) + 1).ToString();
        }

        /// <summary>
        /// Always writes the date, the end attribute, both text elements and the content element,
        /// even when they are empty. Null dates become empty text, which ConvertValueToDateTime
        /// reads back as null. A null End is written as "".
        /// </summary>
        public XElement GetXElement()
        {
            XName rootName = DocumentXmlNamespaces.AnnotationsNamespace + c_rootName;
            XElement rootElement = new XElement(rootName,
                                                new XElement(DocumentXmlNamespaces.DublinCodeNamespace + c_dateName,
                                                             Date != null ? Date.ToString() : ""),
                                                new XElement(DocumentXmlNamespaces.AnnotationsNamespace + c_targetName,
                                                             new XElement(DocumentXmlNamespaces.AnnotationsNamespace +
                                                                          c_fragmentName,
                                                                          new XAttribute(c_startName, Start),
                                                                          new XAttribute(c_endName,
                                                                                         End != null ? End : ""),
                                                                          new XElement(
                                                                              DocumentXmlNamespaces.
                                                                                  AnnotationsNamespace + c_textName,
                                                                              Excerpt))),
                                                new XElement(DocumentXmlNamespaces.AnnotationsNamespace + c_contentName,
                                                             new XElement(
                                                                 DocumentXmlNamespaces.DublinCodeNamespace + c_dateName,
                                                                 ContentDate.HasValue
                                                                     ? ContentDate.Value.ToString()
                                                                     : ""),
                                                             new XElement(
                                                                 DocumentXmlNamespaces.AnnotationsNamespace + c_textName,
                                                                 Content)));
            return rootElement;
        }
        
        #endregion

        #region Private Methods

        /// <summary>
        /// Returns null for a missing element, empty text, or text DateTime.TryParse rejects, so a
        /// bad date in the file never throws.
        /// </summary>
        private static DateTime? ConvertValueToDateTime(XElement element)
        {
            if (element == null)
                return null;

            string dateString = element.Value;
            if (String.IsNullOrEmpty(dateString))
                return null;

            DateTime dateTime;
            if (!DateTime.TryParse(dateString, out dateTime))
                return null;

            return dateTime;
        }

        #endregion

        #region Private members

        /// <summary>
        /// -1 marks an annotation no AnnotationFile has numbered yet; DeleteAnnotation ignores
        /// negative indexes.
        /// </summary>
        private int m_annotationIndex = -1;

        /// <summary>
        /// Local names for the XML layout. Every element name is combined with a namespace; the
        /// start and end attribute names are not.
        /// </summary>
        private const string c_rootName = "annotation";
        private const string c_dateName = "date";
        private const string c_targetName = "target";
        private const string c_fragmentName = "fragment";
        private const string c_contentName = "content";
        private const string c_textName = "text";
        private const string c_startName = "start";
        private const string c_endName = "end";

        private readonly DateTime? m_date;
        private readonly string m_start;
        private readonly string m_end;
        private readonly string m_excerpt;
        /// <summary>
        /// The only text field that can change after construction; UpdateContent changes it.
        /// </summary>
        private string m_content;

        #endregion

        #region Statics

        /// <summary>
        /// Exposed so AnnotationFile.Load can pick out the annotation elements under the root.
        /// </summary>
        public static string RootName
        {
            get { return c_rootName; }
        }
        
        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Frees only the attached Range. DeleteAnnotation calls this after it has removed the
        /// range's highlight.
        /// </summary>
        public void Dispose()
        {
            if (CurrentRange != null)
                CurrentRange.Dispose();
        }

        #endregion
    }
}
