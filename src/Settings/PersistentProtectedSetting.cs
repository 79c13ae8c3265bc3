/*
 * Stores single values encrypted in the appSettings section of a given Configuration. The base
 * class encrypts bytes with Windows data protection for the current user plus the caller's extra
 * entropy, keeps them as Base64 under the setting name, and saves the file on each write. The
 * subclasses convert byte arrays, dates, longs and strings to and from UTF-8 bytes. Writing null
 * removes the entry, and a missing or empty entry reads back as null.
 */
namespace Fennovan.JalsaVel.Settings
{
    using System;
    using System.Configuration;
    using System.Security.Cryptography;

    public abstract class PersistentProtectedSetting
    {
        private readonly string m_settingName;
        private readonly Configuration m_config;
        /// <summary>
        /// Reads need the same entropy bytes that were used for writing; otherwise Unprotect
        /// throws.
        /// </summary>
        private readonly byte[] m_additionalEntropy;

        public PersistentProtectedSetting(Configuration config, string settingName, byte[] additionalEntropy)
        {
            m_config = config;
            m_settingName = settingName;
            m_additionalEntropy = additionalEntropy;
        }

        protected byte[] ReadValue()
        {
            // An absent key and an empty stored value both mean the setting is not set.
            if (m_config.AppSettings.Settings[m_settingName] == null || String.IsNullOrEmpty(m_config.AppSettings.Settings[m_settingName].Value))
            {
                return null;
            }

            byte[] encryptedValue = Convert.FromBase64String(m_config.AppSettings.Settings[m_settingName].Value);
            // Only the same Windows user with the same entropy can decrypt. A mismatch or invalid
            // Base64 throws instead of returning null.
            return ProtectedData.Unprotect(encryptedValue, m_additionalEntropy, DataProtectionScope.CurrentUser);
        }

        protected void WriteValue(byte[] newValue)
        {
            if (newValue == null)
            {
                if (m_config.AppSettings.Settings[m_settingName] != null)
                {
                    m_config.AppSettings.Settings.Remove(m_settingName);
                    // The file is saved and appSettings is refreshed, so later reads through
                    // ConfigurationManager see the change.
                    m_config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection("appSettings");
                }
                // Removing a setting that is absent does nothing and leaves the file untouched.
                return;
            }

            byte[] encryptedValue = ProtectedData.Protect(newValue, m_additionalEntropy, DataProtectionScope.CurrentUser);

            if (m_config.AppSettings.Settings[m_settingName] == null)
            {
                // The first write adds the key and later writes overwrite it; either way the file
                // is saved below.
                m_config.AppSettings.Settings.Add(m_settingName, Convert.ToBase64String(encryptedValue));
            }
            else
            {
                m_config.AppSettings.Settings[m_settingName].Value = Convert.ToBase64String(encryptedValue);
            }

            m_config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }

    public class PersistentByteArrayProtectedSetting : PersistentProtectedSetting
    {
        public PersistentByteArrayProtectedSetting(Configuration config, string settingName, byte[] additionalEntropy)
            : base(config, settingName, additionalEntropy)
        {
        }

        public byte[] Read()
        {
            return ReadValue();
        }
        public void Write(byte[] data)
        {
            WriteValue(data);
        }
    }

    public class PersistentDateTimeProtectedSetting : PersistentProtectedSetting
    {

        public PersistentDateTimeProtectedSetting(Configuration config, string settingName, byte[] additionalEntropy)
            : base(config, settingName, additionalEntropy)
        {
        }

        public DateTime? Read()
        {
            byte[] dateAsBytes = ReadValue();
            if (dateAsBytes == null)
            {
                return null;
            }

            // Dates are stored as text and parsed with the current culture. Text that does not
            // parse reads as null instead of throwing.
            string dateAsString = System.Text.Encoding.UTF8.GetString(dateAsBytes);

            DateTime date;
            if (!DateTime.TryParse(dateAsString, out date))
            {
                return null;
            }
            return date;
        }

        public void Write(DateTime? date)
        {
            if (!date.HasValue)
            {
                WriteValue(null);
                return;
            }

            // ToString on the nullable formats the contained date with the current culture.
            byte[] dateToWrite = System.Text.Encoding.UTF8.GetBytes(date.ToString());

            WriteValue(dateToWrite);
        }
    }

    public class PersistentLongProtectedSetting : PersistentProtectedSetting
    {
        public PersistentLongProtectedSetting(Configuration config, string settingName, byte[] additionalEntropy)
            : base(config, settingName, additionalEntropy)
        {
        }

        public long? Read()
        {
            byte[] longAsBytes = ReadValue();
            if (longAsBytes == null)
            {
                return null;
            }

            string longAsString = System.Text.Encoding.UTF8.GetString(longAsBytes);

            // Stored as decimal text, so 1234 is kept as the UTF-8 bytes of "1234". Text that does
            // not parse reads as null.
            long timestamp;
            if(!Int64.TryParse(longAsString, out timestamp))
            {
                return null;
            }

            return timestamp;
        }

        public void Write(long? settingValue)
        {
            if(!settingValue.HasValue)
            {
                WriteValue(null);
                return;
            }

            byte[] longValue = System.Text.Encoding.UTF8.GetBytes(settingValue.ToString());

            WriteValue(longValue);

        }
    }

    public class PersistentStringProtectedSetting : PersistentProtectedSetting
    {
        public PersistentStringProtectedSetting(Configuration config, string settingName, byte[] additionalEntropy)
            : base(config, settingName, additionalEntropy)
        {
        }

        public string Read()
        {
            byte[] stringAsBytes = ReadValue();
            if (stringAsBytes == null)
            {
                return null;
            }

            string stringAsString = System.Text.Encoding.UTF8.GetString(stringAsBytes);

            return stringAsString;
        }

        public void Write(string stringValue)
        {
            // An empty string is treated like null and removes the setting, so writing "" and then
            // reading returns null.
            if (String.IsNullOrEmpty(stringValue))
            {
                WriteValue(null);
                return;
            }

            byte[] stringValues = System.Text.Encoding.UTF8.GetBytes(stringValue);

            WriteValue(stringValues);
        }
    }
}
