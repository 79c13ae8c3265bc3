/*
 * Loads and saves the application's persistent preferences in an XML configuration file under
 * AppSettings.SettingsPath, through a single instance built by the static constructor. The private
 * constructor opens the mapped configuration and then fills an in-memory field for every setting,
 * so getters only return fields. Plain values are kept as appSettings strings through
 * GetStringSettingValue, GetBoolSettingValue and SaveSetting. The analytics and server-message
 * values go through protected-setting objects bound to the same configuration and entropy. Each
 * setter updates its field and writes to disk at once. ReadEncryptionKey loads or creates a random
 * key protected for the current Windows user.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Settings
{
    public class PersistentSettings
    {
        /// <summary>
        /// Booleans are stored as these two strings rather than as "true" and "false".
        /// </summary>
        private const string c_trueStringRepresentation = "1";
        private const string c_falseStringRepresentation = "0";
        /// <summary>
        /// Length in bytes of a newly generated encryption key, which is 128 bits.
        /// </summary>
        private const int c_encryptionKeySize = 16;

        /// <summary>
        /// The constructor combines this file name with AppSettings.SettingsPath. The names that
        /// follow are the appSettings keys, so renaming any of them leaves the values stored under
        /// the old key unread.
        /// </summary>
        private const string c_filename = "PersistentSettings.xml";
        private const string c_documentOrderName = "DocumentOrder";
        private const string c_lastDocumentName = "LastDocument";
        private const string c_userDocumentFolderName = "UserDocumentFolder";
        private const string c_encryptionKeyName = "Sign";
        private const string c_advancedSettingsActiveName = "AdvancedSettingsActive";
        private const string c_syncEnabledName = "SyncEnabled";
        private const string c_analyticsPublicKeyName = "Analytics";
        private const string c_analyticsPublicKeyRetrievalDateName = "AnalyticsMark";
        private const string c_analyticsLastUploadDateName = "AnalyticsUpload";
        private const string c_analyticsAccessUserIdName = "AnalyticsClause";
        private const string c_analyticsAccessLoginExpirationName = "AnalyticsExp";
        private const string c_analyticsRefreshTokenName = "AnalyticsRefresh";
        private const string c_analyticsAccessHmacName = "AnalyticsComputation";
        private const string c_analyticsServerIndexName = "AnalyticsServerIndex";
        private const string c_lastServerMessageTimestampName = "Message";
        private const string c_lastServerMessageCheckName = "Check";
        private const string c_primaryUserIdName = "Primary";
        private const string c_lastZoomMode = "Zoom";

        /// <summary>
        /// The static constructor creates this before Instance is first read. An exception thrown
        /// while loading the settings reaches callers as a TypeInitializationException, and the
        /// type then stays unusable for the rest of the process.
        /// </summary>
        private static readonly PersistentSettings s_instance;

        public static PersistentSettings Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Passed as the optional entropy to every protected setting and to both
        /// ProtectedData.Protect and Unprotect. Data protected with one entropy cannot be
        /// unprotected with another, so changing this array makes every stored protected value
        /// unreadable, the encryption key included.
        /// </summary>
        private static readonly byte[] s_additionalEntropy = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        static PersistentSettings()
        {
            s_instance = new PersistentSettings();
        }

        /// <summary>
        /// Each of these objects reads and writes one protected entry of m_config. The matching
        /// plain fields below cache the values they read.
        /// </summary>
        private readonly PersistentByteArrayProtectedSetting m_analyticsPublicKeySetting;
        private readonly PersistentDateTimeProtectedSetting m_analyticsPublicKeyRetrievalDateSetting;
        private readonly PersistentDateTimeProtectedSetting m_analyticsLastUploadDateSetting;
        private readonly PersistentStringProtectedSetting m_analyticsAccessUserIdSetting;
        private readonly PersistentStringProtectedSetting m_analyticsAccessLoginExpirationSetting;
        private readonly PersistentStringProtectedSetting m_analyticsRefreshTokenSetting;
        private readonly PersistentStringProtectedSetting m_analyticsAccessHmacSetting;
        private readonly PersistentLongProtectedSetting m_lastServerMessageTimestampSetting;
        private readonly PersistentDateTimeProtectedSetting m_lastServerMessageCheckSetting;

        // Untouchable members
        private Configuration m_config;

        // Shared members
        private DocumentLibraryOrder m_documentOrder;
        /// <summary>
        /// These fields are loaded once in the constructor, and getters never re-read the file.
        /// Changes that anything else makes to the file after loading are not seen.
        /// </summary>
        private string m_lastDocumentName;
        private string m_userDocumentFolder;
        private byte[] m_encryptionKey;
        private bool m_advancedSettingsActive;
        private bool m_syncEnabled;
        private byte[] m_analyticsPublicKey;
        private DateTime? m_analyticsPublicKeyRetrievalDate;
        private DateTime? m_analyticsLastUploadDate;
        private string m_analyticsAccessUserId;
        private string m_analyticsAccessLoginExpiration;
        private string m_analyticsRefreshToken;
        private string m_analyticsAccessHmac;
        private int? m_analyticsServerIndex;
        private long? m_lastServerMessageTimestamp;
        private DateTime? m_lastServerMessageCheck;
        private string m_primaryUserId;
        private ZoomModes? m_lastZoomMode;

        private PersistentSettings()
        {
            // Setup configuration
            ExeConfigurationFileMap map = new ExeConfigurationFileMap();
            // m_config has to be opened before anything else, because every helper and protected
            // setting reads from it.
            map.ExeConfigFilename = Path.Combine(AppSettings.SettingsPath, c_filename);
            m_config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);

            // Setup shared settings
            string docSortOption = GetStringSettingValue(c_documentOrderName);
            // A missing or empty entry gives default(DocumentLibraryOrder), which is numerically
            // 0. Otherwise the stored integer is cast, so "2" becomes the enum value 2. A
            // non-numeric entry makes Int32.Parse throw, which fails the whole load.
            m_documentOrder = string.IsNullOrEmpty(docSortOption) ? default(DocumentLibraryOrder) : (DocumentLibraryOrder)Int32.Parse(docSortOption);
            m_lastDocumentName = GetStringSettingValue(c_lastDocumentName);
            m_userDocumentFolder = GetStringSettingValue(c_userDocumentFolderName);
            m_advancedSettingsActive = GetBoolSettingValue(c_advancedSettingsActiveName);
            m_syncEnabled = GetBoolSettingValue(c_syncEnabledName);
            m_primaryUserId = GetStringSettingValue(c_primaryUserIdName);
            string zoomMode = GetStringSettingValue(c_lastZoomMode);
            // Unlike DocumentOrder, a missing zoom mode stays null instead of falling back to a
            // default value.
            m_lastZoomMode = string.IsNullOrEmpty(zoomMode) ? (ZoomModes?)null : (ZoomModes)Int32.Parse(zoomMode);

            // Setup platform specific settings
            m_analyticsPublicKeySetting = new PersistentByteArrayProtectedSetting(m_config, c_analyticsPublicKeyName, s_additionalEntropy);
            m_analyticsPublicKey = m_analyticsPublicKeySetting.Read();
            m_analyticsPublicKeyRetrievalDateSetting = new PersistentDateTimeProtectedSetting(m_config, c_analyticsPublicKeyRetrievalDateName, s_additionalEntropy);
            m_analyticsPublicKeyRetrievalDate = m_analyticsPublicKeyRetrievalDateSetting.Read();
            m_analyticsLastUploadDateSetting = new PersistentDateTimeProtectedSetting(m_config, c_analyticsLastUploadDateName, s_additionalEntropy);
            m_analyticsLastUploadDate = m_analyticsLastUploadDateSetting.Read();
            m_analyticsAccessUserIdSetting = new PersistentStringProtectedSetting(m_config, c_analyticsAccessUserIdName, s_additionalEntropy);
            m_analyticsAccessUserId = m_analyticsAccessUserIdSetting.Read();
            m_analyticsAccessLoginExpirationSetting = new PersistentStringProtectedSetting(m_config, c_analyticsAccessLoginExpirationName, s_additionalEntropy);
            m_analyticsAccessLoginExpiration = m_analyticsAccessLoginExpirationSetting.Read();
            m_analyticsRefreshTokenSetting = new PersistentStringProtectedSetting(m_config, c_analyticsRefreshTokenName, s_additionalEntropy);
            m_analyticsRefreshToken = m_analyticsRefreshTokenSetting.Read();
            m_analyticsAccessHmacSetting = new PersistentStringProtectedSetting(m_config, c_analyticsAccessHmacName, s_additionalEntropy);
            m_analyticsAccessHmac = m_analyticsAccessHmacSetting.Read();
            // On first run this generates the key and saves the file, so constructing the instance
            // can write to disk.
            ReadEncryptionKey();

            string analyticsServerIndex = GetStringSettingValue(c_analyticsServerIndexName);
            // A missing or empty entry means there is no index, which matches the empty string the
            // setter writes for null.
            m_analyticsServerIndex = string.IsNullOrEmpty(analyticsServerIndex) ? (int?)null : Int32.Parse(analyticsServerIndex);
            m_lastServerMessageTimestampSetting = new PersistentLongProtectedSetting(m_config, c_lastServerMessageTimestampName, s_additionalEntropy);
            m_lastServerMessageTimestamp = m_lastServerMessageTimestampSetting.Read();
            m_lastServerMessageCheckSetting = new PersistentDateTimeProtectedSetting(m_config, c_lastServerMessageCheckName, s_additionalEntropy);
            m_lastServerMessageCheck = m_lastServerMessageCheckSetting.Read();
        }

        /// <summary>
        /// A missing key gives null. An existing empty entry gives its empty string, and callers
        /// treat that like a missing key by testing with IsNullOrEmpty.
        /// </summary>
        private string GetStringSettingValue(string settingName)
        {
            if (m_config.AppSettings.Settings[settingName] == null)
                return null;

            return m_config.AppSettings.Settings[settingName].Value;
        }

        /// <summary>
        /// Only an exact "1" reads as true. A missing key, "0", "true" or any other text reads as
        /// false.
        /// </summary>
        private bool GetBoolSettingValue(string settingName)
        {
            if (m_config.AppSettings.Settings[settingName] == null ||
                m_config.AppSettings.Settings[settingName].Value != c_trueStringRepresentation)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the key when it is absent and overwrites it otherwise. It then saves only the
        /// modified parts of the file and refreshes the cached appSettings section, so the section
        /// is re-read from disk the next time it is requested. Each call saves immediately, so
        /// setting several properties writes the file once per property.
        /// </summary>
        private void SaveSetting(string settingName, string settingValue)
        {
            // Create the setting if it doesn't already exist
            if (m_config.AppSettings.Settings[settingName] == null)
            {
                m_config.AppSettings.Settings.Add(settingName, settingValue);
            }
            else
            {
                m_config.AppSettings.Settings[settingName].Value = settingValue;
            }

            // Save to the disk
            m_config.Save(ConfigurationSaveMode.Modified);

            // Refresh in memory rep
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Writes the same two strings that GetBoolSettingValue reads back.
        /// </summary>
        private void SaveSetting(string settingName, bool settingValue)
        {
            SaveSetting(settingName, settingValue ? c_trueStringRepresentation : c_falseStringRepresentation);
        }

        /// <summary>
        /// A missing entry and an empty entry are both treated as "no key yet". In that case the
        /// method fills a new array with cryptographically random bytes, protects it under
        /// DataProtectionScope.CurrentUser with the shared entropy, and stores the result as
        /// Base64.
        /// </summary>
        private void ReadEncryptionKey()
        {
            if (m_config.AppSettings.Settings[c_encryptionKeyName] == null ||
                string.IsNullOrEmpty(m_config.AppSettings.Settings[c_encryptionKeyName].Value))
            {
                // Key doesn't exist, generate a new one
                RNGCryptoServiceProvider rngProvider = new RNGCryptoServiceProvider();
                m_encryptionKey = new byte[c_encryptionKeySize];
                rngProvider.GetBytes(m_encryptionKey);

                // Encrypt the key for storage
                byte[] encryptedKey = ProtectedData.Protect(m_encryptionKey, s_additionalEntropy, DataProtectionScope.CurrentUser);
                // An existing empty entry is removed first, since Add would give it a second value.
                m_config.AppSettings.Settings.Remove(c_encryptionKeyName);
                // Only the protected form reaches the file; the raw key stays in memory only.
                m_config.AppSettings.Settings.Add(c_encryptionKeyName, System.Convert.ToBase64String(encryptedKey));

                // Save to the disk
                m_config.Save(ConfigurationSaveMode.Modified);

                // Refresh in memory rep
                ConfigurationManager.RefreshSection("appSettings");
            }
            else
            {
                // Retrieve the key
                byte[] encryptedKey = System.Convert.FromBase64String(m_config.AppSettings.Settings[c_encryptionKeyName].Value);
                // Unprotect throws a CryptographicException when the data was protected by another
                // Windows user or has been altered. FromBase64String throws on text that is not
                // Base64.
                m_encryptionKey = ProtectedData.Unprotect(encryptedKey, s_additionalEntropy, DataProtectionScope.CurrentUser);
            }
        }

        /// <summary>
        /// Stored as the enum's integer value, so a value of 3 is saved as "3", the form the
        /// constructor parses back.
        /// </summary>
        public DocumentLibraryOrder DocumentOrder
        {
            get { return m_documentOrder; }
            set
            {
                m_documentOrder = value;
                SaveSetting(c_documentOrderName, ((int)m_documentOrder).ToString());
            }
        }

        public string LastDocumentName
        {
            get { return m_lastDocumentName; }
            set
            {
                m_lastDocumentName = value;
                SaveSetting(c_lastDocumentName, m_lastDocumentName);
            }
        }

        public string UserDocumentFolder
        {
            get { return m_userDocumentFolder; }
            set
            {
                m_userDocumentFolder = value;
                SaveSetting(c_userDocumentFolderName, m_userDocumentFolder);
            }
        }

        /// <summary>
        /// Read-only here: only ReadEncryptionKey sets the key. The getter returns the field's
        /// array itself rather than a copy, so any change a caller makes to it alters the key in
        /// memory for every user of Instance.
        /// </summary>
        public byte[] EncryptionKey
        {
            get { return m_encryptionKey; }
        }

        public bool AdvancedSettingsActive
        {
            get { return m_advancedSettingsActive; }
            set
            {
                m_advancedSettingsActive = value;
                SaveSetting(c_advancedSettingsActiveName, m_advancedSettingsActive);
            }
        }

        public bool SyncEnabled
        {
            get { return m_syncEnabled; }
            set
            {
                m_syncEnabled = value;
                SaveSetting(c_syncEnabledName, m_syncEnabled);
            }
        }

        /// <summary>
        /// The protected properties all follow one pattern: the field is updated first, then the
        /// value is written through its protected-setting object. That object's class decides the
        /// stored format and how null is handled.
        /// </summary>
        public byte[] AnalyticsPublicKey
        {
            get { return m_analyticsPublicKey; }
            set
            {
                m_analyticsPublicKey = value;
                m_analyticsPublicKeySetting.Write(m_analyticsPublicKey);
            }
        }

        public DateTime? AnalyticsPublicKeyRetrievalDate
        {
            get { return m_analyticsPublicKeyRetrievalDate; }
            set
            {
                m_analyticsPublicKeyRetrievalDate = value;
                m_analyticsPublicKeyRetrievalDateSetting.Write(m_analyticsPublicKeyRetrievalDate);
            }
        }

        public DateTime? AnalyticsLastUploadDate
        {
            get { return m_analyticsLastUploadDate; }
            set
            {
                m_analyticsLastUploadDate = value;
                m_analyticsLastUploadDateSetting.Write(m_analyticsLastUploadDate);
            }
        }

        public string AnalyticsAccessUserId
        {
            get { return m_analyticsAccessUserId; }
            set
            {
                m_analyticsAccessUserId = value;
                m_analyticsAccessUserIdSetting.Write(m_analyticsAccessUserId);
            }
        }

        public string AnalyticsAccessLoginExpiration
        {
            get { return m_analyticsAccessLoginExpiration; }
            set
            {
                m_analyticsAccessLoginExpiration = value;
                m_analyticsAccessLoginExpirationSetting.Write(m_analyticsAccessLoginExpiration);
            }
        }

        public string AnalyticsRefreshToken
        {
            get { return m_analyticsRefreshToken; }
            set
            {
                m_analyticsRefreshToken = value;
                m_analyticsRefreshTokenSetting.Write(m_analyticsRefreshToken);
            }
        }

        public string AnalyticsAccessHmac
        {
            get { return m_analyticsAccessHmac; }
            set
            {
                m_analyticsAccessHmac = value;
                m_analyticsAccessHmacSetting.Write(m_analyticsAccessHmac);
            }
        }

        /// <summary>
        /// Null is saved as String.Empty rather than removed, and the constructor reads an empty
        /// entry back as null. So 3 round-trips as "3", and null round-trips as an empty entry.
        /// </summary>
        public int? AnalyticsServerIndex
        {
            get { return m_analyticsServerIndex; }
            set
            {
                m_analyticsServerIndex = value;
                string settingValue = m_analyticsServerIndex.HasValue ? m_analyticsServerIndex.ToString() : String.Empty;
                SaveSetting(c_analyticsServerIndexName, settingValue);
            }
        }

        public long? LastServerMessageTimestamp
        {
            get { return m_lastServerMessageTimestamp; }
            set
            {
                m_lastServerMessageTimestamp = value;
                m_lastServerMessageTimestampSetting.Write(m_lastServerMessageTimestamp);
            }
        }

        public DateTime? LastServerMessageCheck
        {
            get { return m_lastServerMessageCheck; }
            set
            {
                m_lastServerMessageCheck = value;
                m_lastServerMessageCheckSetting.Write(m_lastServerMessageCheck);
            }
        }

        /// <summary>
        /// Saved as a plain, unprotected string, unlike the analytics identifiers above.
        /// </summary>
        public string PrimaryUserId
        {
            get { return m_primaryUserId; }
            set
            {
                m_primaryUserId = value;
                SaveSetting(c_primaryUserIdName, m_primaryUserId);
            }
        }

        /// <summary>
        /// Saved as the enum's integer string. A cleared value passes null to SaveSetting, and the
        /// constructor reads a null or empty entry back as null.
        /// </summary>
        public ZoomModes? LastZoomMode
        {
            get { return m_lastZoomMode; }
            set
            {
                m_lastZoomMode = value;
                SaveSetting(c_lastZoomMode, m_lastZoomMode.HasValue ? ((int)m_lastZoomMode.Value).ToString() : null);
            }
        }
    }
}
