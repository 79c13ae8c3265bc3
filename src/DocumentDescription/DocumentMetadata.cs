using System;
using System.Xml.Linq;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// This class captures the metadata included as part of a document.
    /// </summary>
    public class DocumentMetadata : DocumentData
    {
        #region private
        /// <summary>
        /// This is the name of the element used in the content file containing metadata.
        /// </summary>
        private const string c_metadataName = "metadata";

        /// <summary>
        /// This is the name of the element used in the content file specifying
        /// the unique identifier of the content.
        /// </summary>
        private const string c_identifierName = "identifier";
        private readonly String m_identifier;

        /// <summary>
        /// This is the name of the element used in the content file specifying
        /// the title of the content.
        /// </summary>
        private const string c_titleName = "title";
        private readonly String m_title;

        /// <summary>
        /// This is the name of the element used in the content file specifying
        /// the author of the content.
        /// </summary>
        private const string c_authorName = "creator";
        private readonly String m_author;

        /// <summary>
        /// This is the name of the element used in the content file specifying
        /// the publisher of the content.
        /// </summary>
        private const string c_publisherName = "publisher";
        private readonly String m_publisher;

        /// <summary>
        /// This is the key used to retrieve the document identifier from the document.
        /// </summary>
        private const string c_identifierKey = "DC.identifier";

        /// <summary>
        /// This is the key used to retrieve the document title, if any.
        /// </summary>
        private const string c_titleKey = "DC.title";

        /// <summary>
        /// This is the key used to retrieve the document author, if any.
        /// </summary>
        private const string c_authorKey = "DC.creator";

        /// <summary>
        /// This is the key used to retrieve the document publisher, if any.
        /// </summary>
        private const string c_publisherKey = "DC.publisher";

        /// <summary>
        /// This is the key used to retrieve the "meta-title", if any, defined for the document.
        /// When present, it takes precedence over the standard title.
        /// </summary>
        private const string c_metaTitleKey = "Fennovan.metatitle";

        /// <summary>
        /// This is the key used to retrieve the "meta-author", if any, defined for the document.
        /// When present, it takes precedence over the standard author.
        /// </summary>
        private const string c_metaAuthorKey = "Fennovan.metacreator";

        /// <summary>
        /// This is the key used to retrieve the "meta-publisher", if any, defined for the document.
        /// When present, it takes precedence over the standard publisher.
        /// </summary>
        private const string c_metaPublisherKey = "Fennovan.metapublisher";
        #endregion

        #region public constants
        /// <summary>
        /// Element name that callers use to find this block in the content file.
        /// </summary>
        public static string XmlName { get { return c_metadataName; } }
        #endregion

        #region public accessors
        public String Identifier
        {
            get { return m_identifier; }
        }

        /// <summary>
        /// This is the title of the content. This is not always available; when not available,
        /// this value will be string.Empty.
        /// </summary>
        public String Title
        {
            get { return m_title; }
        }

        /// <summary>
        /// This is the author of the content. This is not always available; when not
        /// available, this value will be string.Empty
        /// </summary>
        public String Author
        {
            get { return m_author; }
        }

        /// <summary>
        /// This is the publisher of the content. This is not always available; when not available,
        /// this value will be string.Empty.
        /// </summary>
        public String Publisher
        {
            get { return m_publisher; }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Reads back the block written by GetXElement, so these Dublin Core child names must match
        /// the ones written there.
        /// </summary>
        public DocumentMetadata(XElement metadata)
        {
            m_identifier = GetElementValue(metadata, DocumentXmlNamespaces.DublinCodeNamespace, c_identifierName);
            m_title = GetElementValue(metadata, DocumentXmlNamespaces.DublinCodeNamespace, c_titleName);
            m_author = GetElementValue(metadata, DocumentXmlNamespaces.DublinCodeNamespace, c_authorName);
            m_publisher = GetElementValue(metadata, DocumentXmlNamespaces.DublinCodeNamespace, c_publisherName);
        }

        /// <summary>
        /// Reads from the native document. Title, author and publisher prefer the Fennovan meta keys
        /// over the DC keys; the identifier has no meta override.
        /// </summary>
        public DocumentMetadata(IntPtr document)
        {
            m_identifier = GetMetadata(document, c_identifierKey);
            m_title = GetMetaMetadata(document, c_metaTitleKey, c_titleKey);
            m_author = GetMetaMetadata(document, c_metaAuthorKey, c_authorKey);
            m_publisher = GetMetaMetadata(document, c_metaPublisherKey, c_publisherKey);
        }

        /// <summary>
        /// A meta value that is present but empty counts as absent, so the standard key is used
        /// instead.
        /// </summary>
        private string GetMetaMetadata(IntPtr document, string metaMetadataName, string metadataName)
        {
            // If there's a "meta" name for the metadata, use that if available.
            String result = GetMetadata(document, metaMetadataName);

            // Otherwise, use the standard metadata name
            if (String.IsNullOrEmpty(result))
                result = GetMetadata(document, metadataName);

            return result;
        }

        /// <summary>
        /// Asks the native side for the size first, then fills a buffer. A size of zero or less
        /// returns string.Empty, which is why the properties hold string.Empty rather than null
        /// when a key is missing.
        /// </summary>
        private string GetMetadata(IntPtr document, string metadataName)
        {
            int size = NativeCommandExecutor.Instance.GetMetadataSize(document, metadataName);
            if (size <= 0)
                return String.Empty;

            // The capacity is two characters above the reported size, for example size 10 gives
            // capacity 12; that capacity is passed as the buffer limit.
            var metadataBuilder = new System.Text.StringBuilder(size + 2);
            NativeCommandExecutor.Instance.GetMetadata(document, metadataName, metadataBuilder, metadataBuilder.Capacity);
            return metadataBuilder.ToString();
        }
        #endregion

        /// <summary>
        /// Always writes all four Dublin Core elements inside the metadata element, so an empty
        /// value still produces an empty element.
        /// </summary>
        public override XElement GetXElement(XNamespace digitalPublishingNamespace)
        {
            var docIdPackageElement = new XElement
            (
                digitalPublishingNamespace + c_metadataName,
                new XElement(DocumentXmlNamespaces.DublinCodeNamespace + c_identifierName, Identifier),
                new XElement(DocumentXmlNamespaces.DublinCodeNamespace + c_titleName, Title),
                new XElement(DocumentXmlNamespaces.DublinCodeNamespace + c_authorName, Author),
                new XElement(DocumentXmlNamespaces.DublinCodeNamespace + c_publisherName, Publisher)
            );
            return docIdPackageElement;
        }
    }
}
