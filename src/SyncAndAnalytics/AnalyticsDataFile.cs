/*
 * Keeps analytics events in a rolling series of files, each holding one JSON document that is
 * encrypted for the current Windows user and stored as Base64. GetCurrentAnalyticsFile picks the
 * newest file or starts a new one and trims old ones. AddEvent and RefreshUserActiveTime change
 * the in-memory document, and Write stamps the token and device header, keeps the JSON text and
 * saves it. Upload gzips that last written or loaded JSON, encrypts it with a fresh AES key
 * wrapped by an RSA public key, and posts it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Management;

using Newtonsoft.Json;

using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class AnalyticsDataFile
    {
        private const string c_currentSchemaVersion = "1";
        /// <summary>
        /// The limit is compared with the character count of the decrypted JSON, not with the
        /// Base64 size on disk; a file at or above it counts as sealed.
        /// </summary>
        private const int c_maxAnalyticsFileSize = 32768; //32kb is the maximum size for an analytics file
        private const int c_encryptionKeySize = 16;
        private readonly static byte[] s_additionalEntropy = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// The pattern matches every name the mask produces, and not the failure table kept in the
        /// same folder.
        /// </summary>
        private const string c_analyticsFilenameMask = "Data_{0}.json";
        private const string c_analyticsFilesPattern = "Data_*.json";
        private readonly string m_filename;

        private readonly JsonAnalyticsFile m_analyticsFile;
        /// <summary>
        /// Holds the plain JSON last loaded or written, empty for a new file until its first Write;
        /// Length and Upload both read it, so event list changes count for neither until Write
        /// runs.
        /// </summary>
        public string m_serializedData;

        public string Filename { get { return m_filename; } }
        public int Length { get { return m_serializedData.Length; } }

        /// <summary>
        /// Creates an empty document in memory only; nothing reaches disk until Write. The "o"
        /// format of a UTC time has a fixed width, so after ':' and '.' become '-', name order
        /// equals creation order.
        /// </summary>
        private AnalyticsDataFile()
        {
            string timestamp = DateTime.UtcNow.ToString("o");
            timestamp = timestamp.Replace(":", "-");
            timestamp = timestamp.Replace(".", "-");
            m_filename = Path.Combine(AppSettings.AnalyticsDataPath, string.Format(c_analyticsFilenameMask, timestamp));

            // Local offset in whole minutes, e.g. 60 for one hour east of UTC or -300 for five
            // hours west.
            this.m_analyticsFile = new JsonAnalyticsFile {AnalyticsAccount = App.GetString("AnalyticsAccount"), UtcOffset = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes, SchemaVersion = c_currentSchemaVersion, EventList = new List<JsonAnalyticsEvent>()};
            this.m_serializedData = string.Empty;
        }

        /// <summary>
        /// Reverses Write: Base64 text, then decryption for the current user, then UTF-8 JSON. Any
        /// failure, such as a file protected by another user or edited by hand, throws out of this
        /// constructor to the caller.
        /// </summary>
        private AnalyticsDataFile(string filename)
        {
            this.m_filename = filename;
            string serializedData = string.Empty;
            using (StreamReader streamReader = new StreamReader(filename))
            {
                serializedData = streamReader.ReadToEnd();
            }
            byte[] encryptedData = Convert.FromBase64String(serializedData);

            // Decrypt the content of the file
            byte[] decryptedData = ProtectedData.Unprotect(encryptedData, s_additionalEntropy, DataProtectionScope.CurrentUser);
            string decryptedSerializedData = Encoding.UTF8.GetString(decryptedData);

            this.m_analyticsFile = JsonConvert.DeserializeObject<JsonAnalyticsFile>(decryptedSerializedData);

            // This is to maintain backwards compatibility with  analytics file format 1.0 whose EventList would be null if no events had been recorded
            if (m_analyticsFile.EventList == null)
            {
                m_analyticsFile.EventList = new List<JsonAnalyticsEvent>();
            }

            this.m_serializedData = decryptedSerializedData;
        }

        /// <summary>
        /// Returns the newest file if it is below the size limit, otherwise a new unsaved file,
        /// then deletes the oldest so at most ten remain once the new one is written. With 12 files
        /// and a newest one under the limit, files 0 and 1 go; with the newest at the limit, files
        /// 0 to 2 go, leaving 9 plus the new one. Failed deletions are ignored and those files
        /// stay.
        /// </summary>
        public static AnalyticsDataFile GetCurrentAnalyticsFile()
        {
            FileInfo[] allAnalyticsFiles = GetAllAnalyticsFiles();
            if (allAnalyticsFiles.Length == 0)
            {
                return new AnalyticsDataFile();
            }

            AnalyticsDataFile currentAnalyticsFile = new AnalyticsDataFile(allAnalyticsFiles[allAnalyticsFiles.Length - 1].FullName);
            int numFilesToKeep = 10;
            if (currentAnalyticsFile.Length >= c_maxAnalyticsFileSize)
            {
                currentAnalyticsFile = new AnalyticsDataFile();
                numFilesToKeep = 9;
            }

            for (int i = 0; i < allAnalyticsFiles.Length - numFilesToKeep; ++i)
            {
                try
                {
                    File.Delete(allAnalyticsFiles[i].FullName);
                }
                catch (Exception)
                {
                }
            }

            return currentAnalyticsFile;
        }

        /// <summary>
        /// Loads and decrypts every file and keeps those at or above the size limit, oldest first;
        /// with forceAllFiles it keeps all of them, the current unfilled one included. A file that
        /// fails to load throws out of the loop.
        /// </summary>
        public static AnalyticsDataFile[] GetSealedAnalyticsFiles(bool forceAllFiles)
        {
            FileInfo[] allAnalyticsFiles = GetAllAnalyticsFiles();
            List<AnalyticsDataFile> sealedAnalyticsFiles = new List<AnalyticsDataFile>();

            foreach (FileInfo fileInfo in allAnalyticsFiles)
            {
                AnalyticsDataFile analyticsDataFile = new AnalyticsDataFile(fileInfo.FullName);
                if ((forceAllFiles || analyticsDataFile.Length >= c_maxAnalyticsFileSize))
                {
                    sealedAnalyticsFiles.Add(analyticsDataFile);
                }
            }

            return sealedAnalyticsFiles.ToArray();
        }

        /// <summary>
        /// Name order is timestamp order, so index 0 is the oldest and the last entry the newest.
        /// DirectoryInfo.GetFiles throws if the analytics folder does not exist.
        /// </summary>
        public static FileInfo[] GetAllAnalyticsFiles()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(AppSettings.AnalyticsDataPath);
            FileInfo[] allAnalyticsFiles = directoryInfo.GetFiles(c_analyticsFilesPattern);
            Array.Sort(allAnalyticsFiles, (fileInfoX, fileInfoY) => string.Compare(fileInfoX.Name, fileInfoY.Name));
            return allAnalyticsFiles;
        }

        /// <summary>
        /// Appends only in memory; the event is lost unless Write follows.
        /// </summary>
        public void AddEvent(AnalyticsEvent analyticsEvent)
        {
            this.m_analyticsFile.EventList.Add(analyticsEvent.GenerateJsonAnalyticsEvent());
        }

        /// <summary>
        /// Rebuilds the token fields and header on each call, so a rewrite carries the current
        /// token and device details; with no token the three fields become empty strings. The
        /// stored form is the JSON encrypted for the current user and Base64-encoded, overwriting
        /// the file.
        /// </summary>
        public void Write(HmacAccessToken accessToken, double mainWindowActualHeight, double mainWindowActualWidth)
        {
            this.m_analyticsFile.UserId = accessToken != null ? accessToken.UserId : string.Empty;
            this.m_analyticsFile.Hmac = accessToken != null ? accessToken.Hmac : string.Empty;
            this.m_analyticsFile.Expiration = accessToken != null ? accessToken.Expiration : string.Empty;

            this.m_analyticsFile.HeaderProperties = GenerateHeaderProperties(mainWindowActualHeight, mainWindowActualWidth);

            string serializedData =
                JsonConvert.SerializeObject(this.m_analyticsFile, Formatting.Indented,
                    new JsonSerializerSettings());
            // The upload sends what was written last, with the token just set.
            this.m_serializedData = serializedData;

            byte[] serializedDataBytes = Encoding.UTF8.GetBytes(serializedData);
            byte[] encryptedSerializedData = ProtectedData.Protect(serializedDataBytes, s_additionalEntropy, DataProtectionScope.CurrentUser);
            string encryptedAndSerializedData = Convert.ToBase64String(encryptedSerializedData);

            // When m_filename is already rooted, as FileInfo.FullName paths are, Path.Combine
            // returns it unchanged.
            using (StreamWriter streamWriter = new StreamWriter(Path.Combine(AppSettings.AnalyticsDataPath, this.m_filename)))
            {
                streamWriter.Write(encryptedAndSerializedData);
            }
        }

        /// <summary>
        /// Gathers device and locale values by name and converts each to its JSON form; names must
        /// be distinct, since Dictionary.Add throws on a repeat.
        /// </summary>
        private Dictionary<string, JsonAnalyticsProperty> GenerateHeaderProperties(double mainWindowActualHeight,
            double mainWindowActualWidth)
        {
            List<IAnalyticsData> headerPropertiesList = new List<IAnalyticsData>();
            headerPropertiesList.Add(new AnalyticsData<string>("deviceSystemName", "Windows Desktop"));
            headerPropertiesList.Add(new AnalyticsData<string>("osVersion", Environment.OSVersion.Version.ToString()));
            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyName assemblyName = assembly.GetName();
            Version version = assemblyName.Version;
            headerPropertiesList.Add(new AnalyticsData<string>("appVersion", version.ToString()));

            // deviceSize is the window diagonal truncated to an int, e.g. 800 by 600 gives
            // sqrt(640000 + 360000) = 1000; with no main window both sizes are 0, giving 0.
            double widthSquared = Math.Pow(mainWindowActualWidth, 2);
            double heightSquared = Math.Pow(mainWindowActualHeight, 2);
            var diagonalSize = (int)Math.Sqrt(widthSquared + heightSquared);
            headerPropertiesList.Add(new AnalyticsData<int>("deviceSize", diagonalSize));

            string manufacturer = string.Empty;
            string model = string.Empty;

            // Across the WMI computer system instances the first non-empty Model and Manufacturer
            // win; either stays empty if none supplies one, giving " | " when both are missing.
            ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
            ManagementObjectCollection instances = mc.GetInstances();

            if (instances.Count != 0)
            {
                foreach (ManagementObject mObject in mc.GetInstances())
                {
                    if (mObject != null)
                    {
                        string mModel = mObject["Model"].ToString();
                        if (string.IsNullOrEmpty(model) && !string.IsNullOrEmpty(mModel))
                        {
                            model = mModel;
                        }

                        string mManufacturer = mObject["Manufacturer"].ToString();
                        if (string.IsNullOrEmpty(manufacturer) && !string.IsNullOrEmpty(mManufacturer))
                        {
                            manufacturer = mManufacturer;
                        }
                    }
                }
            }

            headerPropertiesList.Add(new AnalyticsData<string>("deviceModel", manufacturer + " | " + model));
            headerPropertiesList.Add(new AnalyticsData<string>("countryCode", RegionInfo.CurrentRegion.TwoLetterISORegionName));
            headerPropertiesList.Add(new AnalyticsData<string>("language", CultureInfo.CurrentCulture.Name));

            var headerPropertiesDict = new Dictionary<string, JsonAnalyticsProperty>();
            headerPropertiesList.ForEach(d => headerPropertiesDict.Add(d.Name, d.GenerateJsonAnalyticsProperty()));

            return headerPropertiesDict;
        }

        /// <summary>
        /// Returns true only for HTTP 200, and sets accessRefused for 400, 401 or 403 so the caller
        /// can renew its token. HttpWebRequest reports such codes by throwing WebException, so the
        /// catch reads them from the exception's response; any other error returns false with
        /// accessRefused left false.
        /// </summary>
        public bool Upload(string url, RSAParameters publicKey, out bool accessRefused)
        {
            accessRefused = false;
            try
            {
                WebRequest webRequest = WebRequest.Create(url);
                HttpWebRequest httpWebRequest = webRequest as HttpWebRequest;
                httpWebRequest.Method = "POST";

                byte[] encryptedData = PrepareFileForPost(publicKey);
                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(encryptedData, 0, encryptedData.Length);
                requestStream.Close();

                using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    accessRefused = httpWebResponse != null && (httpWebResponse.StatusCode == HttpStatusCode.BadRequest || httpWebResponse.StatusCode == HttpStatusCode.Forbidden || httpWebResponse.StatusCode == HttpStatusCode.Unauthorized);
                    return httpWebResponse != null && httpWebResponse.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException webException)
            {
                using (HttpWebResponse errorResponse = webException.Response as HttpWebResponse)
                {
                    accessRefused = errorResponse != null && (errorResponse.StatusCode == HttpStatusCode.BadRequest || errorResponse.StatusCode == HttpStatusCode.Forbidden || errorResponse.StatusCode == HttpStatusCode.Unauthorized);
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces the first user-active event with one holding the sum of its stored time and
        /// lastAccumulatedTime, placed first in the list. With no such event the stored time counts
        /// as 0: stored 120000 plus 30000 gives 150000, and no event plus 30000 gives 30000. The
        /// change stays in memory until Write.
        /// </summary>
        public void RefreshUserActiveTime(long lastAccumulatedTime)
        {
            // Get current User Active accumulated time (and remove the event from the analytics file event list)
            long currentAccumulatedTime = 0;
            for (int i = 0; i < m_analyticsFile.EventList.Count; ++i)
            {
                if (UserActiveAnalyticsEvent.IsUserActiveAnalyticsEvent(m_analyticsFile.EventList[i]))
                {
                    currentAccumulatedTime = UserActiveAnalyticsEvent.GetActiveTime(m_analyticsFile.EventList[i]);
                    m_analyticsFile.EventList.RemoveAt(i);
                    break;
                }
            }

            // Add up the current User Active accumulated time with the last accumulated time received as parameter
            long accumulatedTime = 0;
            // -1 marks an unknown total: a negative input or a sum that overflows long yields -1,
            // so once -1 is stored every later sum stays -1.
            if (currentAccumulatedTime < 0 || lastAccumulatedTime < 0)
            {
                accumulatedTime = -1;
            }
            else
            {
                try
                {
                    accumulatedTime = checked(currentAccumulatedTime + lastAccumulatedTime);
                }
                catch (OverflowException)
                {
                    accumulatedTime = -1;
                }
            }

            // Insert (in the first position) the new event with the up to date accumulated User Active time
            UserActiveAnalyticsEvent userActiveAnalyticsEvent = new UserActiveAnalyticsEvent(accumulatedTime);
            m_analyticsFile.EventList.Insert(0, userActiveAnalyticsEvent.GenerateJsonAnalyticsEvent());
        }

        /// <summary>
        /// Builds the request body: gzip the UTF-8 JSON, encrypt that with AES under a new random
        /// 16-byte key, encrypt the key with RSA, then concatenate.
        /// </summary>
        private byte[] PrepareFileForPost(RSAParameters publicKey)
        {
            byte[] uncompressedData = Encoding.UTF8.GetBytes(this.m_serializedData);
            byte[] compressedData = null;

            // Compress the data
            using (MemoryStream compressedDataStream = new MemoryStream())
            {
                // leaveOpen is true so disposing the GZipStream, which writes its final bytes,
                // leaves the memory stream readable for the copy below.
                using (GZipStream gzipStream = new GZipStream(compressedDataStream, CompressionMode.Compress, true))
                {
                    gzipStream.Write(uncompressedData, 0, uncompressedData.Length);
                }

                compressedDataStream.Seek(0, SeekOrigin.Begin);
                compressedData = new byte[compressedDataStream.Length];
                compressedDataStream.Read(compressedData, 0, compressedData.Length);
            }

            // Obtain a random number to generate the key and IV of the AES cipher
            RNGCryptoServiceProvider rngCryptoProvider = new RNGCryptoServiceProvider();
            byte[] cipherKey = new byte[c_encryptionKeySize];
            rngCryptoProvider.GetBytes(cipherKey);

            // Encrypt the compressed data using the AES cipher
            byte[] encryptedData = null;
            using (AesManaged aesCipher = new AesManaged())
            {
	            aesCipher.Key = cipherKey;
                aesCipher.IV = new byte[aesCipher.IV.Length];
	            ICryptoTransform cryptoTransform = aesCipher.CreateEncryptor(aesCipher.Key, aesCipher.IV);

	            using (MemoryStream encryptedDataStream = new MemoryStream())
	            {
    	            using (CryptoStream cryptoStream = new CryptoStream(encryptedDataStream, cryptoTransform, CryptoStreamMode.Write))
    	            {
	                    cryptoStream.Write(compressedData, 0, compressedData.Length);
	                    // Writes the padded last block; reading the stream before this would lose
	                    // the tail of the data.
	                    cryptoStream.FlushFinalBlock();

   	                    encryptedDataStream.Seek(0, SeekOrigin.Begin);
	                    encryptedData = new byte[encryptedDataStream.Length];
	                    encryptedDataStream.Read(encryptedData, 0, encryptedData.Length);
        	        }
                 }
            }

	        // Encrypt the key used for the AES cipher using the RSA cipher
            byte[] encryptedCipherKey = null;
            using (RSACryptoServiceProvider rsaCipher = new RSACryptoServiceProvider())
            {
                rsaCipher.ImportParameters(publicKey);
                // false selects PKCS#1 v1.5 padding rather than OAEP.
                encryptedCipherKey = rsaCipher.Encrypt(cipherKey, false);
            }

            // Concatenate the encrypted key with the encrypted data to obtain the final ciphered data
            byte[] postableData = new byte[encryptedCipherKey.Length + encryptedData.Length];
            encryptedCipherKey.CopyTo(postableData, 0);
            encryptedData.CopyTo(postableData, encryptedCipherKey.Length);

            return postableData;
        }
    }
}
