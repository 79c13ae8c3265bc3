/*
 * Keeps a library entry for a document that could not be loaded, and saves its details in a small
 * XML record. One constructor builds the entry from a newly added file and its load result. The
 * other rebuilds it by reading a record that SaveFile wrote earlier, so the element names and
 * value formats in both must stay in step. CreateUri and CreateFileInfo give the stored path back
 * for another load attempt. DeleteFile removes the record and, unless DetachFile was called first,
 * the document file as well.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;

namespace Fennovan.JalsaVel.DocumentDescription
{
    public class UnloadedDocumentLibraryItem : LibraryItem
    {
        #region Constant names for unloaded doc record 
        /// <summary>
        /// Appended in both constructors; the first names the record after the document file, so
        /// book.pdf gets book.pdf.xml in ExtraRecordsPath.
        /// </summary>
        private const string c_unloadedDocRecordExtension = ".xml";
        /// <summary>
        /// Element names shared by SaveFile and the loading constructor; renaming one makes records
        /// already on disk unreadable for that field.
        /// </summary>
        private const string c_filenameName = "Filename";
        private const string c_addDataName = "AddDate";
        private const string c_loadResultName = "LoadResult";
        private const string c_originalFilenameName = "OriginalFilename";
        private const string c_originalTimestampName = "OriginalTimestamp";
        private const string c_acquisitionMethodName = "AcquisitionMethod";
        #endregion

        #region Static members
        /// <summary>
        /// Loaded once in the static constructor and shared by every instance through CoverImage.
        /// </summary>
        private static readonly BitmapImage s_errorImage;
        private static readonly BitmapImage s_lockedImage;

        public static string Extension { get { return c_unloadedDocRecordExtension; } }
        #endregion

        #region Member variables
        /// <summary>
        /// Local path of the document file itself; CreateUri, CreateFileInfo and DeleteFile all
        /// work from it.
        /// </summary>
        private readonly string m_filename;
        /// <summary>
        /// Full path of the XML record, including its extension.
        /// </summary>
        private readonly string m_recordFilename;
        private readonly DateTime m_addDate;
        private readonly DocLoadResult m_docLoadResult;
        private readonly string m_originalFilename;
        /// <summary>
        /// Stays null when a reloaded record has no usable timestamp element.
        /// </summary>
        private readonly DateTime? m_originalTimestamp;
        private readonly AcquisitionMethodType m_acquisitionMethod;

        /// <summary>
        /// Set only by DetachFile and read only by DeleteFile; it is not saved to the record, so a
        /// rebuilt item starts attached again.
        /// </summary>
        private bool m_fileWasDetached;
        #endregion

        #region Static constructor
        static UnloadedDocumentLibraryItem()
        {
            s_errorImage = AppSettings.GetBitmapFromAssets("cover_error.png");
            s_lockedImage = AppSettings.GetBitmapFromAssets("cover_locked.png");
        }
        #endregion

        #region Properties
        public override string Name 
        { 
            // Comes from the original filename, not the stored local path, so a record without an
            // OriginalFilename element gives a null name.
            get { return Path.GetFileNameWithoutExtension(m_originalFilename); } 
        }
        public override string Author 
        { 
            get { return string.Empty; } 
        }
        public override DateTime AddDate 
        { 
            get { return m_addDate; } 
        }

        public override ImageSource CoverImage
        {
            get
            {
                // LockedFile shows the lock image; every other load result shows the error image.
                switch (m_docLoadResult)
                {
                    case DocLoadResult.LockedFile:
                        return s_lockedImage;
                    default:
                        return s_errorImage;
                }
            }
        }
        public override string OriginalFilename
        {
            get { return m_originalFilename; }
        }
        public override DateTime? OriginalTimestamp
        {
            get { return m_originalTimestamp; }
        }
        public override DateTime? LoanExpirationDate 
        { 
            get { return null; }
        }
        public AcquisitionMethodType AcquisitionMethod
        {
            get { return m_acquisitionMethod; }
        }
        #endregion

        #region Constructors
        public UnloadedDocumentLibraryItem(Uri uri, FileInfo fileInfo, DocumentTypeCharacteristics characteristics, DocLoadResult result, AcquisitionMethodType acquisitionMethod)
            : base(characteristics)
        {
            // saving the original field data
            m_docLoadResult = result;
            // Stored in UTC and saved with RoundtripKind, so the reloaded value keeps its UTC
            // kind.
            m_addDate = DateTime.Now.ToUniversalTime();
            // LocalPath turns the file URI into a plain path; CreateUri builds a file URI back
            // from it.
            m_filename = uri.LocalPath;
            m_recordFilename = Path.Combine(AppSettings.ExtraRecordsPath, Path.GetFileName(m_filename) + c_unloadedDocRecordExtension);

            m_originalFilename = fileInfo.FullName;
            // Last write time in UTC; SaveFile stores it as ticks.
            m_originalTimestamp = fileInfo.LastWriteTimeUtc;
            m_acquisitionMethod = acquisitionMethod;

            m_fileWasDetached = false;
        }

        public UnloadedDocumentLibraryItem(string recordFilename)
            : base(recordFilename)
        {
            m_fileWasDetached = false;

            // Callers pass the record path without its suffix, which is added here.
            m_recordFilename = recordFilename + c_unloadedDocRecordExtension;

            // Load throws if the record is missing or is not well-formed XML, and nothing here
            // catches it, so the exception reaches the caller.
            XDocument xmlFile               = XDocument.Load(m_recordFilename);
            XElement  rootElement           = xmlFile.Root;
            XElement  fileNameElement       = rootElement.Element(c_filenameName);
            XElement  addDateElement        = rootElement.Element(c_addDataName);
            XElement  originalFilenameEl    = rootElement.Element(c_originalFilenameName);
            XElement  originalTimestampEl   = rootElement.Element(c_originalTimestampName);
            

            // Filename and AddDate are required: if either element is missing, reading .Value
            // throws, unlike the two optional original-file elements above.
            m_filename = fileNameElement.Value;
            m_addDate = XmlConvert.ToDateTime(addDateElement.Value, XmlDateTimeSerializationMode.RoundtripKind);

            if (originalFilenameEl != null)
                m_originalFilename = originalFilenameEl.Value;

            long originalTicks;
            // SaveFile writes an empty element when there is no timestamp, and TryParse fails on
            // it, so null round-trips; the ticks are rebuilt without their DateTimeKind, so a
            // reloaded value has Kind Unspecified.
            if (originalTimestampEl != null && long.TryParse(originalTimestampEl.Value, out originalTicks))
                m_originalTimestamp = new DateTime(originalTicks);

            // Both enums are stored by SaveFile as integers and read back through
            // GetEnumElementValue, which throws if either element is absent or not numeric.
            m_docLoadResult       = GetEnumElementValue<DocLoadResult>(rootElement, c_loadResultName);
            m_acquisitionMethod   = GetEnumElementValue<AcquisitionMethodType>(rootElement, c_acquisitionMethodName);
        }

        // Try to get an int element by name from the passed in XElement
        private T GetEnumElementValue<T>(XElement rootElement, string fieldName) where T : struct
        {
            XElement valueElement = rootElement.Element(fieldName);

            if (valueElement == null)
                throw new InvalidDataException("The \"" + fieldName + "\" field should be present in the unloaded document record.");
            int valueInt;
            if (!Int32.TryParse(valueElement.Value, out valueInt))
                throw new InvalidDataException("The \"" + fieldName + "\" field is not a parseable number.");

            // Boxing the int and unboxing it as T only works when T is int or an enum whose
            // underlying type is int; otherwise this throws InvalidCastException. For example, the
            // text "2" becomes (DocLoadResult)2, whether or not the enum names that value.
            return (T)(object)valueInt;
        }
        #endregion

        public override string GetLoanExpirationTime(bool shortForm)
        {
            return string.Empty;
        }

        public Uri CreateUri()
        {
            // Rebuilds a file-scheme URI with an empty host from the stored local path.
            return new UriBuilder { Scheme = Uri.UriSchemeFile, Host = string.Empty, Path = m_filename }.Uri;
        }
        public FileInfo CreateFileInfo()
        {
            // Only wraps the path; the file may no longer exist.
            return new FileInfo(m_filename);
        }

        public void DetachFile()
        {
            // Makes DeleteFile keep the document file while still removing the record.
            m_fileWasDetached = true;
        }

        protected override void SaveFile()
        {
            // The loading constructor never checks the root name; it only looks up the child
            // elements.
            XName metadataRootElementName = "UnloadedDocumentRecord";
            XElement changedMetadataRoot = new XElement(
                metadataRootElementName,
                new XElement(c_filenameName, m_filename),
                new XElement(c_addDataName, XmlConvert.ToString(m_addDate, XmlDateTimeSerializationMode.RoundtripKind)),
                new XElement(c_loadResultName, (int) m_docLoadResult),
                new XElement(c_originalFilenameName, m_originalFilename),
                new XElement(c_originalTimestampName, m_originalTimestamp == null ? "" : m_originalTimestamp.Value.Ticks.ToString()),
                new XElement(c_acquisitionMethodName, (int) m_acquisitionMethod)
            );

            try
            {
                var settings = new XmlWriterSettings {Indent = true};
                // XmlWriter.Create overwrites any existing record at this path.
                using (XmlWriter xmlWriter = XmlWriter.Create(m_recordFilename, settings))
                {
                    changedMetadataRoot.WriteTo(xmlWriter);
                }
            }
            // Fail gracefully if we can't save for whatever reason
            catch (Exception) { }
        }

        protected override void DeleteFile()
        {
            // Delete the record file
            try
            {
                File.Delete(m_recordFilename);
            }
            // Fail gracefully if we can't delete for whatever reason
            catch (Exception) { }

            // Only delete the actual DRM file if it was not detached
            if (!m_fileWasDetached)
            {
                try
                {
                    File.Delete(m_filename);
                }
                // Fail gracefully if we can't delete for whatever reason
                catch (Exception) { }
            }
        }
    }
}
