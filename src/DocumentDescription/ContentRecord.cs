using System;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// This class represents a content record that points to a given book.
    /// </summary>
    public class ContentRecord : DocumentFile
    {
        // Extensions for content records
        private const string c_contentRecordExtension = ".xml";
        public static string Extension
        {
            get
            {
                return (c_contentRecordExtension);
            }
        }


        // Types of data chunks in the Content Record
        private enum DataPiece
        {
            Metadata,
            PrivateData,
            LastRead,
            /// <summary>
            /// NumOfPieces sizes the array, so any new piece must be listed before it.
            /// </summary>
            NumOfPieces
        }


        // The constant values in the XML files
        private const string c_addDateName = "addDate";
        private const string c_contentName = "content";
        private const string c_hrefAttribute = "href";
        private const string c_filenameAttribute = "filename";


        #region Member Variables
        // The Date that this book was added to the reader
        private readonly DateTime m_addDate;

        // The data making up the rest of the ContentRecord object
        private readonly DocumentData[] m_dataPieces;

        // The name and path of this content record file
        private readonly string m_filename;

        // The URL that points to the book of this content record
        private readonly Uri m_uri;
        #endregion


        #region Properties
        public string Title
        {
            get
            {
                // A missing metadata piece gives an empty title instead of null.
                if (!(m_dataPieces[(int)DataPiece.Metadata] is DocumentMetadata metadata))
                {
                    return (string.Empty);
                }

                return (metadata.Title);
            }
        }

        public DateTime AddDate
        {
            get 
            {
                return (m_addDate);
            }
        }

        public Uri Uri
        {
            get
            {
                return (m_uri);
            }
        }

        public string Filename
        {
            get
            {
                // This is the book's local path, not the record file in m_filename.
                return (m_uri.LocalPath);
            }
        }

        public DocumentMetadata Metadata
        {
            get
            {
                return (m_dataPieces[(int)DataPiece.Metadata] as DocumentMetadata);
            }
        }

        public DocumentPrivateData PrivateData
        {
            get
            {
                return (m_dataPieces[(int)DataPiece.PrivateData] as DocumentPrivateData);
            }
        }

        public DocumentLastRead LastRead
        {
            get
            {
                return (m_dataPieces[(int)DataPiece.LastRead] as DocumentLastRead);
            }

            set
            {
                m_dataPieces[(int)DataPiece.LastRead] = value;
            }
        }
        #endregion



        #region Constructors

        /// <summary>
        /// This function creates a new Content Record.
        /// </summary>
        /// <param name="uri">The URL to open the book.</param>
        public ContentRecord(IntPtr document, Uri uri, FileInfo fileInfo, DocumentPassword password)
        {
            // This is the day that this object is created
            m_addDate = DateTime.Now.ToUniversalTime();

            // These path strings indicate where the book and content file is
            m_uri = uri;
            // The record is named after the book's file name plus ".xml". Example:
            // "C:\Books\novel.epub" gives "novel.epub.xml" in the content records folder.
            m_filename = Path.Combine(AppSettings.ContentRecordsPath, Path.GetFileName(uri.LocalPath) + c_contentRecordExtension);

            // Initialize an array of DataPiece's to hold all of the information for a content record
            m_dataPieces = new DocumentData[(int)DataPiece.NumOfPieces];
            m_dataPieces[(int)DataPiece.Metadata] = new DocumentMetadata(document);
            m_dataPieces[(int)DataPiece.PrivateData] = new DocumentPrivateData(document, fileInfo, password);
            // m_dataPieces[(int)DataPiece.LastRead] is left to null.
        }


        /// <summary>
        /// This function loads the Content Record from disk.
        /// </summary>
        /// <param name="filename">The full path of the content record, WITHOUT the extension.</param>
        public ContentRecord(string filename)
        {
            // The caller passes the path without ".xml", and it is appended here.
            m_filename = filename + c_contentRecordExtension;

            // Initialize an array of DataPiece's to hold all of the information for a content record
            m_dataPieces = new DocumentData[(int)DataPiece.NumOfPieces];

            // Load up the XML document.  Any exception that occurs will be the caller's responsibility.
            XDocument xmlDocument = XDocument.Load(m_filename);
            XElement root = xmlDocument.Root;

            // Get the date the book was added
            XElement addDateElement = this.GetDataElement(root, c_addDateName);
            // RoundtripKind restores the DateTime kind that SaveFile wrote.
            m_addDate = XmlConvert.ToDateTime(addDateElement.Value, XmlDateTimeSerializationMode.RoundtripKind);

            // Get the href of the book
            XElement contentElement = this.GetDataElement(root, c_contentName);
            XAttribute hrefAttribute = contentElement.Attribute(c_hrefAttribute);
            if (hrefAttribute != null)
            {
                // href takes precedence. The filename attribute is read only when href is absent.
                m_uri = new Uri(hrefAttribute.Value);
            }
            else
            {
                // The content element has a filename element instead.  This is the other way to have it appear
                if (!(contentElement.Attribute(c_filenameAttribute) is XAttribute filenameAttribute))
                {
                    throw new InvalidDataException("The content element in the Content Record must have either a \"href\" attribute or a \"filename\" attribute");
                }

                string bookFullname = null;
                // A relative filename is resolved against the documents folder.
                if (Path.IsPathRooted(filenameAttribute.Value))
                {
                    bookFullname = filenameAttribute.Value;
                }
                else
                {
                    bookFullname = Path.Combine(AppSettings.DocumentsPath, filenameAttribute.Value);
                }

                UriBuilder builder = new UriBuilder();
                builder.Scheme = Uri.UriSchemeFile;
                builder.Host = string.Empty;
                builder.Path = bookFullname;
                m_uri = builder.Uri;
            }

            // Get the pieces of information for the content record
            m_dataPieces[(int)DataPiece.Metadata] = new DocumentMetadata(GetDataElement(root, DocumentMetadata.XmlName));
            // Metadata and private data are required, and GetDataElement throws
            // InvalidDataException if either is missing.
            m_dataPieces[(int)DataPiece.PrivateData] = new DocumentPrivateData(GetDataElement(root, DocumentPrivateData.XmlName));

            // The last piece is optional
            XElement lastReadElement = root.Element(DocumentXmlNamespaces.DigitalPublishingNamespace + DocumentLastRead.XmlName);
            // Without the element, LastRead stays null, as it does for a newly created record.
            if (lastReadElement != null)
            {
                m_dataPieces[(int)DataPiece.LastRead] = new DocumentLastRead(DocumentXmlNamespaces.DigitalPublishingNamespace, lastReadElement);
            }
        }

        // Retrieve a data element from the given XML, throwing an exception if the element isn't there.
        private XElement GetDataElement(XElement root, string xmlName)
        {
            XElement element = root.Element(DocumentXmlNamespaces.DigitalPublishingNamespace + xmlName);
            if (element == null)
            {
                throw new InvalidDataException(string.Format("A Content Record must have a \"{0}\" element in it.", xmlName));
            }

            return (element);
        }
        #endregion

        /// <summary>
        /// Save the content record to its file.
        /// </summary>
        protected override void SaveFile()
        {
            XElement root = new XElement(DocumentXmlNamespaces.DigitalPublishingNamespace + "contentRecord",
                new XAttribute(XNamespace.Xmlns + DocumentXmlNamespaces.DublinCodePrefix, DocumentXmlNamespaces.DublinCodeUrl),
                new XAttribute(XNamespace.Xmlns + DocumentXmlNamespaces.DigitalEditionsPrefix, DocumentXmlNamespaces.DigitalEditionsUrl),
                new XAttribute("xmlns", DocumentXmlNamespaces.DigitalPublishingUrl));

            root.Add(new XElement(DocumentXmlNamespaces.DigitalPublishingNamespace + c_addDateName,
                XmlConvert.ToString(AddDate, XmlDateTimeSerializationMode.RoundtripKind)));
            // The location is always saved as href, so later loads take the href branch.
            root.Add(new XElement(DocumentXmlNamespaces.DigitalPublishingNamespace + c_contentName,
                new XAttribute(c_hrefAttribute, m_uri.ToString())));

            // Pieces are written in enum order, and null ones, typically LastRead, are left out.
            for (int i = 0; i < (int)DataPiece.NumOfPieces; i++)
            {
                if (m_dataPieces[i] != null)
                {
                    root.Add(m_dataPieces[i].GetXElement(DocumentXmlNamespaces.DigitalPublishingNamespace));
                }
            }

            // Write failures are swallowed, so a save that fails leaves no sign to the caller.
            try
            {
                // Save the file to the designated path
                var writerSettings = new XmlWriterSettings
                {
                    Indent = true
                };
                using (var writer = XmlWriter.Create(m_filename, writerSettings))
                {
                    root.WriteTo(writer);
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void DeleteFile()
        {
            // Delete the Content Record
            try
            {
                File.Delete(m_filename);
            }
            catch (Exception)
            {
            }

        }
    }
}
