using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Linq;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// This class captures details about this document that are private to this application,
    /// such as page count, stored passwords, loan details and reading statistics.
    /// </summary>
    public class DocumentPrivateData : DocumentData
    {
        #region private
        /// <summary>
        /// This fixed encryption IV (initialization vector) is used to encrypt the credentials
        /// stored in the content file.
        /// </summary>
        private static readonly byte[] s_iv = {0x38, 0x82, 0xAE, 0x08, 0xD9, 0xE3, 0xCC, 0xA5, 0x20, 0xF6, 0x0A, 0xF0, 0xCA, 0x85, 0x7C, 0x8F};

        /// <summary>
        /// This is the name of the element used in the content file for the document
        /// private metadata.
        /// </summary>
        private const string c_privateDataName = "privateData";

        /// <summary>
        /// This is the name of the element used in the content file for the page count.
        /// </summary>
        private const string c_pageCountName = "totalPageCount";
        private readonly long m_pageCount;

        /// <summary>
        /// This is the name of the element used in the content file defining whether the
        /// document has simple password set to "on".
        /// </summary>
        private const string c_isPasswordProtectedName = "set";

        /// <summary>
        /// This is the name of the element used in the content file to store the simple
        /// password.
        /// </summary>
        private const string c_passwordName = "var";
        private readonly DocumentPassword m_password;

        /// <summary>
        /// This is the name of the element in the content file to indicate that the document
        /// has a password-hashing configuration.
        /// </summary>
        private const string c_isPassHashProtected = "phs";

        /// <summary>
        /// This is the name of the element in the content file to store the username for a password-hashing
        /// configuration.
        /// </summary>
        private const string c_passHashUsername = "phn";

        /// <summary>
        /// This is the name of the element in the content file to store the password for a password-hashing
        /// configuration.
        /// </summary>
        private const string c_passHashPassword = "php";

        /// <summary>
        /// This is the name of the element used in the content file to store the time
        /// at which a loaned document will expire.
        /// </summary>
        private const string c_loanExpirationDate = "loanExpirationDate";
        private readonly DateTime? m_loanExpirationDate;

        /// <summary>
        /// This is the name of the element used in the content file to store the identifier
        /// for any current loan of a document.
        /// </summary>
        private const string c_loanId = "loanId";
        private readonly string m_loanId;

        /// <summary>
        /// This is the name of the element used in the content file to store the queue
        /// of timestamps.
        /// </summary>
        private const string c_timestampQueue = "timestampQueue";
        private readonly TimestampQueue m_timestampQueue;

        /// <summary>
        /// This is the name of the element used in the content file to store the percentage
        /// value for the most recent tripwire boundary crossed, if any.
        /// </summary>
        private const string c_lastTripwirePercentage = "tripwire";

        /// <summary>
        /// This is the name of the element used in the content file to store the cumulative
        /// amount of time spent reading the document.
        /// </summary>
        private const string c_totalTimeSpent = "timeSpent";

        /// <summary>
        /// This is the name of the element used in the content file to store the date on
        /// which a given document was first opened.
        /// </summary>
        private const string c_firstTimeRead = "firstTime";

        /// <summary>
        /// This is the name of the element used in the content file to store a flag value
        /// indicating whether or not the user declined to synchronize.
        /// </summary>
        private const string c_declinedToSynchronize = "declined";
        /// <summary>
        /// Not readonly, because SetFirstReadDate fills it in after construction.
        /// </summary>
        private long? m_firstReadDate;

        /// <summary>
        /// This is the name of the element used in the content file to store the filename that the
        /// document had when it was added to the library, if any.
        /// </summary>
        private const string c_originalFilename = "originalFilename";
        private readonly string m_originalFilename;

        /// <summary>
        /// This is the name of the element used in the content file to store the modification
        /// time of the document file that the user opened that was added to the library, if any.
        /// </summary>
        private const string c_originalTimestamp = "originalTimestamp";
        private readonly DateTime? m_originalTimestamp;
        #endregion

        #region public constants
        public static string XmlName { get { return c_privateDataName; } }
        #endregion

        #region public accessors
        public Int64 PageCount
        {
            get { return m_pageCount; }
        }
        public DocumentPassword Password
        {
            get { return m_password; }
        }
        public DateTime? LoanExpirationDate
        {
            get { return m_loanExpirationDate; }
        }
        public string LoanId
        {
            get { return m_loanId; }
        }
        public long? FirstReadDate
        {
            get { return m_firstReadDate; }
        }
        public TimestampQueue TimestampQueue
        {
            get { return m_timestampQueue; }
        }
        public int LastTripwirePercentage { get; set; }
        public int TotalTimeSpent { get; set; }
        public string OriginalFilename
        {
            get { return m_originalFilename; }
        }
        public DateTime? OriginalTimestamp
        {
            get { return m_originalTimestamp; }
        }
        #endregion

        /// <summary>
        /// Data for a newly added document: empty timestamp queue, zero counters, no first-read
        /// date. The loan expiry is taken only when the permissions report a non-empty loan id;
        /// otherwise it stays null. The original filename and the file's UTC write time are
        /// recorded.
        /// </summary>
        public DocumentPrivateData(IntPtr document, FileInfo fileInfo, DocumentPassword password)
        {
            m_pageCount = NativeCommandExecutor.Instance.GetPageCount(document);
            m_password = password;

            m_timestampQueue = new TimestampQueue(string.Empty);

            PermissionSet permissions = new PermissionSet(document);
            m_loanId = permissions.LoanId;
            if (!string.IsNullOrEmpty(m_loanId))
                m_loanExpirationDate = permissions.LoanExpiration;

            LastTripwirePercentage = 0;
            TotalTimeSpent = 0;

            m_originalFilename = fileInfo.FullName;
            m_originalTimestamp = fileInfo.LastWriteTimeUtc;
        }

        /// <summary>
        /// Page count is required: a missing or non-numeric value throws InvalidDataException. The
        /// password-hash flag is checked before the simple-password flag, so hash credentials win
        /// when both are set; with neither flag set, a plain DocumentPassword is used.
        /// </summary>
        public DocumentPrivateData(XElement privateData)
        {
            string pageCountString = GetElementValue(privateData, DocumentXmlNamespaces.DigitalEditionsNamespace, c_pageCountName);
            if (!Int64.TryParse(pageCountString, out m_pageCount))
                throw new InvalidDataException("Value of page count cannot be parsed as a number.");

            if (GetOptionalBooleanElementValue(privateData, DocumentXmlNamespaces.DigitalEditionsNamespace, c_isPassHashProtected, false))
            {
                string encryptedUsername = GetElementValue(privateData, DocumentXmlNamespaces.DigitalEditionsNamespace, c_passHashUsername);
                // A stored value that is not valid Base64, or that was encrypted with a different
                // key, makes this throw, and the exception leaves the constructor.
                string username = DecryptData(encryptedUsername);
                string encryptedPassword = GetElementValue(privateData, DocumentXmlNamespaces.DigitalEditionsNamespace, c_passHashPassword);
                string password = DecryptData(encryptedPassword);
                m_password = new DocumentPassHashCredentials(username, password);
            }
            else if (GetOptionalBooleanElementValue(privateData, DocumentXmlNamespaces.DigitalEditionsNamespace, c_isPasswordProtectedName, false))
            {
                string encryptedPassword = GetElementValue(privateData, DocumentXmlNamespaces.DigitalEditionsNamespace, c_passwordName);
                String password = DecryptData(encryptedPassword);
                m_password = new DocumentSimplePassword(password);
            }
            else
            {
                m_password = new DocumentPassword();
            }

            m_loanId = GetOptionalElementValue(privateData, DocumentXmlNamespaces.DigitalEditionsNamespace, c_loanId);
            // Loan id and expiry are read independently; either may be absent.
            m_loanExpirationDate = GetOptionalDateTimeElementValue(privateData, DocumentXmlNamespaces.DigitalEditionsNamespace, c_loanExpirationDate);

            m_timestampQueue = new TimestampQueue(GetOptionalElementValue(privateData, DocumentXmlNamespaces.DigitalEditionsNamespace, c_timestampQueue));
            LastTripwirePercentage = GetOptionalIntElementValue(privateData, DocumentXmlNamespaces.DigitalEditionsNamespace, c_lastTripwirePercentage, 0);
            TotalTimeSpent = GetOptionalIntElementValue(privateData, DocumentXmlNamespaces.DigitalEditionsNamespace, c_totalTimeSpent, 0);
            m_firstReadDate = GetOptionalNullableLongElementValue(privateData, DocumentXmlNamespaces.DigitalEditionsNamespace, c_firstTimeRead);

            m_originalFilename = GetOptionalElementValue(privateData, DocumentXmlNamespaces.DigitalEditionsNamespace, c_originalFilename);

            // The value is stored as raw ticks of the UTC write time. new DateTime(ticks) gives a
            // DateTime with Kind Unspecified.
            long? originalTimestampAsUtcTicks = GetOptionalNullableLongElementValue(privateData, DocumentXmlNamespaces.DigitalEditionsNamespace, c_originalTimestamp);
            if (originalTimestampAsUtcTicks != null)
                m_originalTimestamp = new DateTime((long)originalTimestampAsUtcTicks);
        }

        /// <summary>
        /// Reverses EncryptData: Base64-decodes the text, then AES-decrypts it with the key from
        /// the persistent settings and the same s_iv. A different key in the settings makes
        /// previously stored credentials unreadable.
        /// </summary>
        private string DecryptData(string encryptedText)
        {
            using (AesManaged aesManaged = new AesManaged())
            {
                aesManaged.Key = PersistentSettings.Instance.EncryptionKey;
                aesManaged.IV = s_iv;
                ICryptoTransform decryptor = aesManaged.CreateDecryptor(aesManaged.Key, aesManaged.IV);

                using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(encryptedText)))
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                using (StreamReader decryptedReader = new StreamReader(cryptoStream))
                return decryptedReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Text is written through StreamWriter's default UTF-8 encoding, matching the StreamReader
        /// in DecryptData. The result is Base64 so it can sit in an XML element.
        /// </summary>
        private string EncryptData(string clearText)
        {
            byte[] encrypted;
            using (AesManaged aesManaged = new AesManaged())
            {
                aesManaged.Key = PersistentSettings.Instance.EncryptionKey;
                aesManaged.IV = s_iv;
                ICryptoTransform encryptor = aesManaged.CreateEncryptor(aesManaged.Key, aesManaged.IV);

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        swEncrypt.Write(clearText);
                    // ToArray runs only after the CryptoStream is disposed, because disposing it
                    // flushes the final padded block. MemoryStream.ToArray still works after the
                    // stream has been closed.
                    encrypted = msEncrypt.ToArray();
                }
            }
            return Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// Set the "first read date" if it hasn't yet been set.
        /// </summary>
        public void SetFirstReadDate()
        {
            // If they already have one, don't do anything
            if (m_firstReadDate.HasValue)
                return;

            // Otherwise, set it using the current time.
            DateTime now = DateTime.UtcNow;
            // Stored as a Unix timestamp rather than a DateTime.
            m_firstReadDate = AppSettings.ConvertDateTimeToUnixTimestamp(now);
        }

        /// <summary>
        /// Page count, queue, counters, first-read date, original filename and original timestamp
        /// are always written. A null first-read date or timestamp becomes an empty element. The
        /// timestamp is written as ticks, which the constructor reads back.
        /// </summary>
        public override XElement GetXElement(XNamespace digitalPublishingNamespace)
        {
            XName pdpElementName = digitalPublishingNamespace + c_privateDataName;
            var privateDataPackageElement = new XElement
            (
                pdpElementName,
                new XElement(DocumentXmlNamespaces.DigitalEditionsNamespace + c_pageCountName, PageCount.ToString()),
                new XElement(DocumentXmlNamespaces.DigitalEditionsNamespace + c_timestampQueue, m_timestampQueue.ToString()),
                new XElement(DocumentXmlNamespaces.DigitalEditionsNamespace + c_lastTripwirePercentage, LastTripwirePercentage.ToString()),
                new XElement(DocumentXmlNamespaces.DigitalEditionsNamespace + c_totalTimeSpent, TotalTimeSpent.ToString()),
                new XElement(DocumentXmlNamespaces.DigitalEditionsNamespace + c_firstTimeRead, m_firstReadDate.ToString()),
                new XElement(DocumentXmlNamespaces.DigitalEditionsNamespace + c_originalFilename, m_originalFilename),
                new XElement(DocumentXmlNamespaces.DigitalEditionsNamespace + c_originalTimestamp, m_originalTimestamp == null ? "" : m_originalTimestamp.Value.Ticks.ToString())
            );

            if (m_loanExpirationDate != null)
            {
                // The loan id is written only alongside an expiry, so an id without an expiry is
                // not saved.
                privateDataPackageElement.Add(new XElement(DocumentXmlNamespaces.DigitalEditionsNamespace + c_loanId, m_loanId));
                privateDataPackageElement.Add(new XElement(DocumentXmlNamespaces.DigitalEditionsNamespace + c_loanExpirationDate, m_loanExpirationDate.Value.ToString()));
            }

            if (m_password != null && m_password.IsSet)
            {
                // Only these two password types are stored; any other subtype writes nothing even
                // when IsSet is true.
                if (m_password is DocumentSimplePassword)
                {
                    privateDataPackageElement.Add(new XElement(DocumentXmlNamespaces.DigitalEditionsNamespace + c_isPasswordProtectedName, ConvertBooleanValueForStorage(m_password.IsSet)));
                    DocumentSimplePassword password = m_password as DocumentSimplePassword;
                    privateDataPackageElement.Add(new XElement(DocumentXmlNamespaces.DigitalEditionsNamespace + c_passwordName, EncryptData(password.Text)));
                }
                else if (m_password is DocumentPassHashCredentials)
                {
                    privateDataPackageElement.Add(new XElement(DocumentXmlNamespaces.DigitalEditionsNamespace + c_isPassHashProtected, ConvertBooleanValueForStorage(m_password.IsSet)));
                    DocumentPassHashCredentials password = m_password as DocumentPassHashCredentials;
                    privateDataPackageElement.Add(new XElement(DocumentXmlNamespaces.DigitalEditionsNamespace + c_passHashUsername, EncryptData(password.Username)));
                    privateDataPackageElement.Add(new XElement(DocumentXmlNamespaces.DigitalEditionsNamespace + c_passHashPassword, EncryptData(password.Password)));
                }
            }

            return privateDataPackageElement;
        }
    }
}
