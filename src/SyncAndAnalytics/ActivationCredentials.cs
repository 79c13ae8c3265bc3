/*
 * Loads device activation credentials from the current user's registry and turns one set into the
 * XML login string used for a first cloud login. Each credentials set is a registry subkey whose
 * default value is "credentials". Its own subkeys each hold a field name in their default value
 * and that field's text in "value". GetDefaultCredential picks the set whose user field matches
 * the primary user ID, or the first set when no primary user is recorded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fennovan.JalsaVel.Settings;
using Microsoft.Win32;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
	public class ActivationCredentials
	{
        /// <summary>
        /// Maps field names such as "user" and "username" to their stored text.
        /// </summary>
        private readonly Dictionary<string, string> m_credentials;

        private const string c_credentialsRegKey = "\\Activation";
        private const string c_credentialsName = "credentials";
        private const string c_valueName = "value";

        private const string c_user = "user";
        private const string c_pkcs12 = "pkcs12";
        private const string c_licenseCertificate = "licenseCertificate";
        private const string c_privateLicenseKey = "privateLicenseKey";
        private const string c_authenticationCertificate = "authenticationCertificate";
        private const string c_username = "username";

        /// <summary>
        /// If a subkey lacks either value, GetValue returns null and ToString throws
        /// NullReferenceException; two subkeys with the same field name make Add throw
        /// ArgumentException.
        /// </summary>
        public ActivationCredentials(RegistryKey regKey)
        {
            m_credentials = new Dictionary<string, string>();

            var subKeyName = regKey.GetSubKeyNames();
            foreach (string name in subKeyName)
            {
                using (RegistryKey iteratorKey = regKey.OpenSubKey(name))
                {
                    string value = iteratorKey.GetValue(string.Empty).ToString();
                    m_credentials.Add(value, iteratorKey.GetValue(c_valueName).ToString());
                }
            }
        }

        private static ActivationCredentials[] GetAllCredentials()
        {
            var credentialsList = new List<ActivationCredentials>();
            string activationEntryKey = AppSettings.ActivationRegistryPath;

            // Opens the Activation subkey under the path from AppSettings; the method returns
            // null, not an empty array, when that key is absent.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(activationEntryKey + c_credentialsRegKey))
            {
                if (key == null)
                {
                    return null;
                }

                string[] subKeyName = key.GetSubKeyNames();
                foreach (string name in subKeyName)
                {
                    using (RegistryKey iteratorKey = key.OpenSubKey(name))
                    {
                        string keyType = iteratorKey.GetValue(string.Empty).ToString();
                        if (keyType == c_credentialsName)
                        {
                            var cred = new ActivationCredentials(iteratorKey);
                            credentialsList.Add(cred);
                        }
                    }
                }
            }

            return credentialsList.ToArray();
        }

        /// <summary>
        /// Returns null when no sets exist, or when a primary user ID is recorded but no set's user
        /// field equals it; the first set is used only when no primary user is recorded.
        /// </summary>
        public static ActivationCredentials GetDefaultCredential()
        {
            ActivationCredentials[] credentials = GetAllCredentials();

            if (credentials == null || credentials.Length <= 0)
            {
                return null;
            }
            else if (string.IsNullOrEmpty(PersistentSettings.Instance.PrimaryUserId))
            {
                return credentials[0];
            }
            else
            {
                foreach (ActivationCredentials cred in credentials)
                {
                    if (cred.MatchUserId(PersistentSettings.Instance.PrimaryUserId))
                    {
                        return cred;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Emits the six fields in a fixed order. A missing field throws KeyNotFoundException, and
        /// values are inserted without escaping, so each must already be valid XML text.
        /// </summary>
        public string GenerateLoginString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append("<adept:credentials xmlns:adept=\"http://ns.adobe.com/adept\">");

            builder.Append("<adept:user>" + m_credentials[c_user] + "</adept:user>");
            builder.Append("<adept:pkcs12>" + m_credentials[c_pkcs12] + "</adept:pkcs12>");
            builder.Append("<adept:licenseCertificate>" + m_credentials[c_licenseCertificate] + "</adept:licenseCertificate>");
            builder.Append("<adept:privateLicenseKey>" + m_credentials[c_privateLicenseKey] + "</adept:privateLicenseKey>");
            builder.Append("<adept:authenticationCertificate>" + m_credentials[c_authenticationCertificate] + "</adept:authenticationCertificate>");
            builder.Append("<adept:username>" + m_credentials[c_username] + "</adept:username>");

            builder.Append("</adept:credentials>");

            return builder.ToString();
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive; it throws KeyNotFoundException if the set
        /// has no user field.
        /// </summary>
        public bool MatchUserId(string userId)
        {
            return m_credentials[c_user] == userId;
        }
	}
}
