/*
 * Holds the namespace URIs and prefixes used when reading or writing document XML for XHTML,
 * digital publishing, digital editions, Dublin Core and annotations. Each URI is kept as a string
 * constant, and all but XHTML are also exposed as XNamespace objects built once in the static
 * constructor. Callers can use the XNamespace objects to build element names, or use the URL and
 * prefix strings to write namespace declarations.
 */
using System.Xml.Linq;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    ///     The XML namespaces and prefixes used in documents.
    /// </summary>
    public static class DocumentXmlNamespaces
    {
        #region Fields

        private const string c_xhtmlUrl = "http://www.w3.org/1999/xhtml";
        private const string c_digitalPublishingUrl = "http://ns.adobe.com/digitalpublishing";
        private const string c_digitalEditionsUrl = "http://ns.adobe.com/digitaleditions";
        private const string c_dublinCodeUrl = "http://purl.org/dc/elements/1.1/";
        private const string c_annotationUrl = "http://ns.adobe.com/digitaleditions/annotations";
        private const string c_xhtmlPrefix = "xhtml";
        private const string c_digitalEditionsPrefix = "de";
        private const string c_dublinCodePrefix = "dc";
        /// <summary>
        /// Filled in the static constructor from the matching URL constants, so each object and its
        /// URL property always name the same namespace.
        /// </summary>
        private static readonly XNamespace s_dpNamespace;
        private static readonly XNamespace s_dcNamespace;
        private static readonly XNamespace s_deNamespace;
        private static readonly XNamespace s_annotNamespace;

        #endregion

        #region Properties

        /// <summary>
        /// XHTML is exposed only as a URL string and a prefix; no XNamespace object exists for it
        /// here.
        /// </summary>
        public static string XhtmlUrl
        {
            get { return c_xhtmlUrl; }
        }

        public static string XhtmlPrefix
        {
            get { return c_xhtmlPrefix; }
        }

        public static XNamespace DigitalPublishingNamespace
        {
            get { return s_dpNamespace; }
        }

        public static string DigitalPublishingUrl
        {
            get { return c_digitalPublishingUrl; }
        }

        public static XNamespace DublinCodeNamespace
        {
            get { return s_dcNamespace; }
        }

        public static string DublinCodeUrl
        {
            get { return c_dublinCodeUrl; }
        }

        public static string DublinCodePrefix
        {
            get { return c_dublinCodePrefix; }
        }

        public static XNamespace DigitalEditionsNamespace
        {
            get { return s_deNamespace; }
        }

        public static string DigitalEditionsUrl
        {
            get { return c_digitalEditionsUrl; }
        }

        public static string DigitalEditionsPrefix
        {
            get { return c_digitalEditionsPrefix; }
        }

        public static XNamespace AnnotationsNamespace
        {
            get { return s_annotNamespace; }
        }

        public static string AnnotationsUrl
        {
            get { return c_annotationUrl; }
        }

        #endregion

        /// <summary>
        ///     Creates the namespace instances.
        /// </summary>
        static DocumentXmlNamespaces()
        {
            // The string-to-XNamespace conversion goes through XNamespace.Get, so these instances
            // are the same objects as any other XNamespace created from an identical URI.
            s_dpNamespace = c_digitalPublishingUrl;
            s_deNamespace = c_digitalEditionsUrl;
            s_dcNamespace = c_dublinCodeUrl;
            s_annotNamespace = c_annotationUrl;
        }
    }
}
