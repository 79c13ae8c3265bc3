using System;
using System.Xml.Linq;
using System.Xml;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Stores last read status as per DigitalPublishingMetadata schema.
    /// </summary>
    public class DocumentLastRead : DocumentData
    {
        private readonly DateTime m_date;
        private readonly string m_bookmark;
        private readonly string m_lastPageNumber;

        private const string c_lastReadName = "lastRead";
        private const string c_dateName = "date";
        private const string c_bookmarkName = "bookmark";
        private const string c_lastPageNumberName = "lastPageNumber";

        /// <summary>
        /// Gets the name of the XML element which holds this struct.
        /// </summary>
        /// <value>
        /// The name of the XML.
        /// </value>
        public static string XmlName { get { return c_lastReadName; } }

        public string Bookmark { get { return this.m_bookmark; } }
        public string LastPageNumber { get { return this.m_lastPageNumber; } }
        public DateTime Date { get { return this.m_date; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentLastRead" /> struct.
        /// </summary>
        /// <param name="digitalPublishingNamespace">The digital publishing namespace used to parse the XElement.</param>
        /// <param name="lastRead">The last read element portion of the metadata xml, with all values inside except for the resource type and inner resource type.</param>
        public DocumentLastRead(XNamespace digitalPublishingNamespace, XElement lastRead)
        {
            // All three elements are required. RoundtripKind keeps the stored UTC marker, so the
            // value reads back as UTC.
            this.m_date = XmlConvert.ToDateTime(GetElementValue(lastRead, digitalPublishingNamespace, c_dateName), XmlDateTimeSerializationMode.RoundtripKind);
            this.m_bookmark = GetElementValue(lastRead, digitalPublishingNamespace, c_bookmarkName);
            this.m_lastPageNumber = GetElementValue(lastRead, digitalPublishingNamespace, c_lastPageNumberName);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentLastRead" /> struct.
        /// </summary>
        /// <param name="bookmark">The bookmark indicating where reading last stopped.</param>
        /// <param name="lastPageNumber">The last page number that was read.</param>
        public DocumentLastRead(string bookmark, string lastPageNumber)
        {
            this.m_bookmark = bookmark;
            this.m_lastPageNumber = lastPageNumber;
            // Stored in UTC. Together with RoundtripKind on save, the time reads back with its UTC
            // kind.
            this.m_date = DateTime.Now.ToUniversalTime(); ;
        }

        /// <summary>
        /// Gets the XElement used to store this object in the metadata.
        /// </summary>
        /// <param name="digitalPublishingNamespace">The digital publishing namespace used to create the XElement.</param>
        /// <returns></returns>
        public override XElement GetXElement(XNamespace digitalPublishingNamespace)
        {
            // Element names and order match what the XElement constructor reads, so the output can
            // be loaded back by it.
            XElement lastRead = new XElement(digitalPublishingNamespace + c_lastReadName,
                new XElement(digitalPublishingNamespace + c_dateName, XmlConvert.ToString(this.m_date, XmlDateTimeSerializationMode.RoundtripKind)),
                new XElement(digitalPublishingNamespace + c_bookmarkName, this.m_bookmark),
                new XElement(digitalPublishingNamespace + c_lastPageNumberName, this.m_lastPageNumber)
            );
            return lastRead;
        }
    }
}
