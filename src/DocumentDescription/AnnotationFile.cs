/*
 * Keeps the in-memory list of one book's annotations and stores it as an XML file under
 * AppSettings.AnnotationsPath, named after the book file with ".annot" appended. Load replaces the
 * list from that file and skips entries it cannot read; SaveFile writes the whole list back. Each
 * added or loaded annotation gets a number from a per-instance counter, and DeleteAnnotation
 * matches on that number. HighlightAnnotations applies ranges to a Document and DeleteAnnotation
 * removes them. GetAnnotations sorts the stored list itself, which changes what positional access
 * returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// This class manages all descriptions of annotations for a particular ePub book.
    /// </summary>
    public class AnnotationFile : DocumentFile
    {
        #region Constructors

        /// <summary>
        /// Creates an instance of the class based on a book file name.
        /// </summary>
        /// <param name="filename">The name of the book file.</param>
        public AnnotationFile(string filename)
        {
            // A null or empty name throws before any path is built.
            if (String.IsNullOrEmpty(filename))
                throw new ArgumentException("Must give a valid book filename to the constructor of AnnotationFile.");

            // Only the file-name part is kept, so "/books/a.epub" maps to "a.epub.annot". Books
            // with the same file name in different folders therefore share one annotation file.
            string basefilename = Path.GetFileName(filename) + c_annotationExtension;
            m_filename = Path.Combine(AppSettings.AnnotationsPath, basefilename);
        }

        /// <summary>
        /// Creates an instance of the class based on a book file Uri.
        /// </summary>
        /// <param name="uri">The Uri to a book file.</param>
        public AnnotationFile(Uri uri)
        {
            // Uses the Uri's LocalPath, so a file Uri maps to the same annotation file as the
            // string constructor does for the same book.
            string filename = Path.GetFileName(uri.LocalPath) + c_annotationExtension;
            m_filename = Path.Combine(AppSettings.AnnotationsPath, filename);
        }

        #endregion

        #region Public members

        public bool AreThereExportableNotes
        {
            // True when at least one note or highlight exists; bookmarks alone do not count.
            get { return m_annotations.Count(a => a.Type != AnnotationType.Bookmark) > 0; }
        }

        #endregion

        #region Other Public methods

        public void AddAnnotation(Annotation annotation, Document doc)
        {
            // The index is assigned before the annotation is stored so DeleteAnnotation can find
            // it later.
            annotation.UpdateIndex(this);
            m_annotations.Add(annotation);
        }

        public void DeleteAnnotation(int annotationIndex, Document doc)
        {
            // Negative indexes, including the -1 of an unnumbered annotation, and unknown indexes
            // are ignored without error.
            if(annotationIndex < 0)
                return;

            int index = m_annotations.FindIndex(a => a.Index == annotationIndex);
            if(index < 0)
                return;

            Annotation annotation = m_annotations[index];
            m_annotations.RemoveAt(index);
            // Bookmarks carry no highlight. For other types the highlight is removed here, before
            // Dispose releases CurrentRange.
            if (annotation.Type != AnnotationType.Bookmark)
            {
                if (annotation.CurrentRange != null)
                {
                    doc.RemoveHighlight(annotation.CurrentRange);
                }
            }
            annotation.Dispose();
        }

        /// <summary>
        /// This is a position in the current list order, which GetAnnotations may have changed. It
        /// is not the Annotation.Index value.
        /// </summary>
        public Annotation GetAnnotation(int index)
        {
            return m_annotations[index];
        }

        public Annotation[] GetAnnotations(AnnotationType? type, AnnotationOrder order, 
            ViewModelDoc viewModelDoc)
        {
            IComparer<Annotation> comparer = null;

            // Any order value other than the two handled cases throws ArgumentException.
            switch (order)
            {
                case AnnotationOrder.ByDate: comparer = new AnnotationDateComparer(); break;
                case AnnotationOrder.ByLocation: comparer = new AnnotationLocationComparer(viewModelDoc); break;
                default: throw new ArgumentException("An invalid Annotation order was passed to AnnotationFile.GetAnnotations().");
            }
            // Sorts m_annotations itself, so GetAnnotation(int), GetAnnotationNames and SaveFile
            // all follow this order afterward. List.Sort is not stable, so annotations that
            // compare equal may swap places.
            m_annotations.Sort(comparer);

            if (type == null)
                return m_annotations.ToArray();

            // Filters on the derived Type, so asking for Note returns only annotations with
            // non-empty content.
            return m_annotations.Where(a => a.Type == type).ToArray();
        }

        /// <summary>
        /// Names come out in the list's current order, which matches the last GetAnnotations sort.
        /// </summary>
        public string[] GetAnnotationNames(ViewModelDoc viewModelDoc)
        {
            List<string> names = new List<string>();
            m_annotations.ForEach(a =>
                                     {
                                         names.Add(a.GetName(viewModelDoc));
                                     });
            return names.ToArray();
        }

        public void HighlightAnnotations(Document doc)
        {
            foreach (Annotation annotation in m_annotations)
            {
                // Only annotations with a non-empty End get a Range. Those loaded without an end
                // attribute keep a null CurrentRange.
                if (!String.IsNullOrEmpty(annotation.End))
                {
                    Range range = new Range(doc.GetLocationFromBookmark(annotation.Start),
                                            doc.GetLocationFromBookmark(annotation.End));
                    range.HighlightType = HighlightType.Annotation;
                    annotation.CurrentRange = range;
                    doc.HighlightRange(range);
                }
            }
        }

        public void Load()
        {
            // Clearing first means a missing or unreadable file leaves the list empty. The index
            // counter is not reset, so numbers keep rising across reloads.
            m_annotations.Clear();

            if (!File.Exists(m_filename))
                return;

            try
            {
                XDocument document = XDocument.Load(m_filename);

                // Only direct children of the root with the annotation name are read; the
                // publication element and anything else are skipped.
                foreach (XElement element in document.Root.Elements(DocumentXmlNamespaces.AnnotationsNamespace + Annotation.RootName))
                {
                    try
                    {
                        // A malformed element throws in the constructor and is skipped before it
                        // gets an index.
                        Annotation annotation = new Annotation(element);
                        annotation.UpdateIndex(this);
                        m_annotations.Add(annotation);
                    }
                    catch (Exception)
                    {
                        // Something went wrong converting the information in the annotation file, so we ignore this annotation.
                        continue;
                    }
                }
            }
            catch (Exception)
            {
                // Something went wrong in opening the annotation file, so we just ignore it.
                return;
            }
        }

        /// <summary>
        /// Returns the current value, then increments it: 0, 1, 2 and so on for this instance.
        /// </summary>
        public int RequestNextAnnotationIndex()
        {
            return m_nextAnnotationIndex++;
        }

        #endregion

        #region Protected Methods

        protected override void SaveFile()
        {
            // The root declares the annotations namespace as the default, adds the XHTML and
            // DublinCode prefixes, and includes an empty publication block.
            XElement root = new XElement(DocumentXmlNamespaces.AnnotationsNamespace + "annotationSet",
                                         new XAttribute(XNamespace.Xmlns + DocumentXmlNamespaces.XhtmlPrefix,
                                                        DocumentXmlNamespaces.XhtmlUrl),
                                         new XAttribute(XNamespace.Xmlns + DocumentXmlNamespaces.DublinCodePrefix,
                                                        DocumentXmlNamespaces.DublinCodeUrl),
                                         new XAttribute("xmlns", DocumentXmlNamespaces.AnnotationsUrl),
                                         new XElement(DocumentXmlNamespaces.AnnotationsNamespace + "publication",
                                                    new XElement(DocumentXmlNamespaces.DublinCodeNamespace + "title", ""),
                                                    new XElement(DocumentXmlNamespaces.DublinCodeNamespace + "creator", ""),
                                                    new XElement(DocumentXmlNamespaces.DublinCodeNamespace + "publishier", ""),
                                                    new XElement(DocumentXmlNamespaces.DublinCodeNamespace + "identifier", "")));

            // Annotations are written in the list's current order, which may be a sort order left
            // by GetAnnotations.
            m_annotations.ForEach(a => root.Add(a.GetXElement()));

            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                // XmlWriter.Create replaces any existing file. Errors are swallowed, so a failed
                // save is not reported to the caller.
                using(XmlWriter xmlWriter = XmlWriter.Create(m_filename, settings))
                {
                    root.WriteTo(xmlWriter);
                }
            }
            catch (Exception)
            {
                // We couldn't save the Annotations file for some reason, so just return.
            }
        }

        /// <summary>
        /// Any failure to delete, including a missing file, is swallowed.
        /// </summary>
        protected override void DeleteFile()
        {
            try
            {
                File.Delete(m_filename);
            }
            catch (Exception) {}
        }

        #endregion

        #region Private members

        private const string c_annotationExtension = ".annot";

        private readonly string m_filename;
        private List<Annotation> m_annotations = new List<Annotation>();
        private int m_nextAnnotationIndex = 0;

        #endregion
    }
}
