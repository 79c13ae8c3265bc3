/*
 * Persists, per analytics file path, how many uploads have failed, as an XML file in the analytics
 * folder, so counts survive restarts. The constructor loads it and each change rewrites the whole
 * file, shaped like <table><item filename="..." num="2" /></table>.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class AnalyticsEventsFileTable
    {
        private const string c_filename = "filedata.xml";
        private const string c_tableName = "table";
        private const string c_itemName = "item";
        private const string c_filenameAttribute = "filename";
        private const string c_numAttribute = "num";        
        
        private readonly Dictionary<string, int> m_fileTable;
        private readonly string m_filename;

        /// <summary>
        /// Any problem, whether a missing file, a bad item or a repeated filename that makes
        /// Dictionary.Add throw, discards every entry loaded so far and starts with an empty table.
        /// </summary>
        public AnalyticsEventsFileTable()
        {
            m_filename = Path.Combine(AppSettings.AnalyticsDataPath, c_filename);

            m_fileTable = new Dictionary<string, int>();
            try
            {
                XDocument xmlTable = XDocument.Load(m_filename);
                XElement root = xmlTable.Root;
                // Only direct item children of the root are read; the root's own name is not
                // checked.
                IEnumerable<XElement> itemNodes = root.Elements(c_itemName);

                foreach (XElement itemNode in itemNodes)
                {
                    XAttribute filenameAttribute = itemNode.Attribute(c_filenameAttribute);
                    if (filenameAttribute == null)
                    {
                        throw new InvalidDataException("One of the \"item\" nodes in the AnalyticsEventsFileTable is missing the \"filename\" attribute.");
                    }

                    XAttribute numAttribute = itemNode.Attribute(c_numAttribute);
                    if (numAttribute == null)
                    {
                        throw new InvalidDataException("One of the \"item\" nodes in the AnalyticsEventsFileTable is missing the \"num\" attribute.");
                    }
                    int numFailures;
                    if (!Int32.TryParse(numAttribute.Value, out numFailures))
                    {
                        throw new InvalidDataException("One of the \"item\" nodes in the AnalyticsEventsFileTable contains a \"num\" attribute that cannot be parsed.");
                    }

                    m_fileTable.Add(filenameAttribute.Value, numFailures);
                }
            }
            catch (Exception)
            {
                m_fileTable = new Dictionary<string, int>();
            }
        }

        /// <summary>
        /// A file with no entry counts as 0 failures.
        /// </summary>
        public int GetNumFailuresForFile(string filename)
        {
            int numFailures;
            if (!m_fileTable.TryGetValue(filename, out numFailures))
            {
                return 0;
            }

            return numFailures;
        }

        /// <summary>
        /// A first failure stores 1 and later ones add 1; the table is saved each time.
        /// </summary>
        public void IncreaseNumFailuresForFile(string filename)
        {
            if (m_fileTable.ContainsKey(filename))
            {
                m_fileTable[filename]++;
            }
            else
            {
                m_fileTable[filename] = 1;
            }
            WriteTable();
        }

        /// <summary>
        /// Removing an unknown name changes nothing, but the table is still rewritten.
        /// </summary>
        public void RemoveFile(string filename)
        {
            m_fileTable.Remove(filename);
            WriteTable();
        }

        /// <summary>
        /// Write errors are swallowed, so memory and disk may differ until the next successful
        /// write; the file is replaced whole each time.
        /// </summary>
        private void WriteTable()
        {
            try
            {
                XElement root = new XElement(c_tableName);
                foreach (var entry in m_fileTable)
                {
                    root.Add(new XElement(c_itemName,
                        new XAttribute(c_filenameAttribute, entry.Key),
                        new XAttribute(c_numAttribute, entry.Value)));
                }

                XmlWriterSettings writerSettings = new XmlWriterSettings();
                writerSettings.Indent = true;
                using (XmlWriter xmlWriter = XmlWriter.Create(m_filename, writerSettings))
                {
                    root.WriteTo(xmlWriter);
                }
            }
            catch (Exception)
            {                
            }
        }
    }
}
