/*
 * Coordinates analytics through one shared instance: events go onto a background task, then are
 * recorded, stamped with active time and uploaded under a lock that serializes the file work. Each
 * pass ensures an access token, appends the event to the current file, folds in time from the
 * active time counter, gets an RSA public key cached for a day in persistent settings, and uploads
 * each sealed file. Failures are counted per file in the failure table; a file is deleted after a
 * successful upload or its third failure, and a refused upload renews the token for the remaining
 * files.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class AnalyticsEngine
    {
        private const int c_maxNumberOfAnalyticsFiles = 10;
        private const int c_maxNumberOfFailures = 3;
        /// <summary>
        /// 300000 ms of inactivity, handed to the active time counter.
        /// </summary>
        private const double c_inactivityPeriod = 5 * 60000; // 5 minutes * 60000 ms/minute
        private const int c_tripwirePercentage = 10;

        /// <summary>
        /// The server domain is prefixed directly, so it must end with its own slash for these
        /// paths to join.
        /// </summary>
        private const string c_publicKeyUrlMask = "{0}cloud/cert";
        private const string c_dataUrlMask = "{0}cloud/periodic";

        private static readonly AnalyticsEngine s_instance;

        private readonly ActiveTimeCounter m_activeTimeCounter;
        private readonly AnalyticsEventsFileTable m_fileTable;

        public static AnalyticsEngine Instance { get { return s_instance; } }

        public int TripwirePercentage {
            get { return c_tripwirePercentage; }
        }

        static AnalyticsEngine()
        {
            s_instance = new AnalyticsEngine();
        }

        public AnalyticsEngine()
        {            
            m_activeTimeCounter = new ActiveTimeCounter(c_inactivityPeriod);
            m_fileTable = new AnalyticsEventsFileTable();
        }

        public void StopInactiveTimer()
        {
            m_activeTimeCounter.Stop();
        }

        public void ResetInactiveTimer()
        {
            m_activeTimeCounter.Reset();
        }

        public void MarkTimeHasChanged()
        {
            m_activeTimeCounter.SetTimeWasChanged();
        }

        /// <summary>
        /// Takes the same lock as the upload pass so files are not deleted during one; failed
        /// deletions are skipped, and the failure table file stays since the pattern does not match
        /// it.
        /// </summary>
        public void EraseAllAnalyticsFiles()
        {
            lock (this)
            {
                FileInfo[] allFiles = AnalyticsDataFile.GetAllAnalyticsFiles();

                foreach (FileInfo fileInfo in allFiles)
                {
                    try
                    {
                        fileInfo.Delete();
                    }
                    catch (Exception)
                    {                        
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while the cloud service is disabled. The container is built here, on the
        /// calling thread, so the window size is read there; the caller does not wait for the task.
        /// </summary>
        public void AddAnalyticsEvent(AnalyticsEvent analyticsEvent)
        {
            if (!CloudService.Instance.IsEnabled)
            {
                return;
            }

            // We might be in the UI thread so we have to start a separate
            // thread to avoid hanging the app
            AnalyticsDataContainer dataContainer = new AnalyticsDataContainer(analyticsEvent);
            Task task = new Task(InnerAddAnalyticsEvent, dataContainer);
            task.Start();
        }
        private void InnerAddAnalyticsEvent(object analyticsDataContainerObj)
        {
            AnalyticsDataContainer dataContainer = analyticsDataContainerObj as AnalyticsDataContainer;
            if (dataContainer == null)
            {
                throw new ArgumentException("You can only call AnalyticsEngine.InnerAddAnalyticsEvent() with an AnalyticsDataContainer object as parameter.");
            }

            SyncAddAnalyticsEvent(dataContainer, false);
        }

        /// <summary>
        /// Runs one full record-and-upload pass synchronously. A null event skips recording and
        /// only uploads; forceAllFiles uploads every file, the current one included, which is then
        /// deleted once its upload succeeds.
        /// </summary>
        public void SyncAddAnalyticsEvent(AnalyticsDataContainer dataContainer, bool forceAllFiles)
        {
            // Renewal happens before the lock, so it can run while another pass holds it; it
            // receives a copy carrying only the window size.
            if (CloudService.Instance.AccessTokenKeeper.Token == null)
            {
                CloudService.Instance.AccessTokenKeeper.SyncRenewToken(new AnalyticsDataContainer(dataContainer));
            }
            HmacAccessToken accessToken = CloudService.Instance.AccessTokenKeeper.Token;

            lock (this)
            {
                // Get current analytics file or create a new one if necessary.
                AnalyticsDataFile currentAnalyticsFile = AnalyticsDataFile.GetCurrentAnalyticsFile();
                if (dataContainer.AnalyticsEvent != null)
                {
                    // Add event and save the analytics file (the event may be null in case we
                    // started the app and all our close analytics files need to be uploaded)
                    currentAnalyticsFile.AddEvent(dataContainer.AnalyticsEvent);
                    currentAnalyticsFile.Write(accessToken, dataContainer.MainWindowActualHeight, dataContainer.MainWindowActualWidth);
                }

                // If we have no valid access token, we can't send analytics data to the cloud,
                // so no need to continue with the execution trying, to upload the data.
                if (accessToken == null)
                {
                    // Returning here skips ZeroCounter, so active time keeps accumulating until a
                    // pass with a token records it.
                    return;
                }

                // Gather up-to-date active time data and save it to the current analytics file
                long activeTime;
                if (m_activeTimeCounter.GetTotalTime(out activeTime))
                {
                    currentAnalyticsFile.RefreshUserActiveTime(activeTime);
                    currentAnalyticsFile.Write(accessToken, dataContainer.MainWindowActualHeight, dataContainer.MainWindowActualWidth);
                }
                // Zeroed whether or not GetTotalTime succeeded, so time already added to the file
                // is not counted again next pass.
                m_activeTimeCounter.ZeroCounter();

                // Try to get a public key to encrypt the anaytics file. If we fail, we can't send the data
                RSAParameters? publicKey = GetAnalyticsPublicKey();
                if (!publicKey.HasValue)
                {
                    return;
                }

                string uploadUrl = string.Format(c_dataUrlMask, CloudService.Instance.ServerDomain);

                // Upload all analytics files except for the current one
                foreach (AnalyticsDataFile analyticsDataFile in AnalyticsDataFile.GetSealedAnalyticsFiles(forceAllFiles))
                {
                    // Rewriting before upload refreshes the token in the stored file and in the
                    // text the upload sends.
                    analyticsDataFile.Write(accessToken, dataContainer.MainWindowActualHeight, dataContainer.MainWindowActualWidth);
  
                    bool uploadSucceeded = false;
                    bool accessRefused;
                    if (analyticsDataFile.Upload(uploadUrl, publicKey.Value, out accessRefused))
                    {
                        uploadSucceeded = true;
                    }
                    else
                    {
                        // The persisted count grows by one; at three failures the file is handled
                        // like an uploaded one and deleted, discarding its data.
                        m_fileTable.IncreaseNumFailuresForFile(analyticsDataFile.Filename);
                        if (m_fileTable.GetNumFailuresForFile(analyticsDataFile.Filename) >= c_maxNumberOfFailures)
                        {
                            uploadSucceeded = true;
                        }
                    }

                    if (uploadSucceeded)
                    {
                        try
                        {
                            // Delete and table removal share one try: if the delete fails, the
                            // table entry is kept and the file is tried again on a later pass.
                            File.Delete(analyticsDataFile.Filename);
                            m_fileTable.RemoveFile(analyticsDataFile.Filename);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // A refused upload drops and renews the token; if renewal fails the remaining
                    // files wait for a later pass, otherwise they are rewritten with the new
                    // token. The refused file was already counted as a failure.
                    if (accessRefused)
                    {
                        CloudService.Instance.AccessTokenKeeper.ResetToken();
                        CloudService.Instance.AccessTokenKeeper.SyncRenewToken(new AnalyticsDataContainer(dataContainer));
                        if (CloudService.Instance.AccessTokenKeeper.Token == null)
                        {
                            return;
                        }
                        accessToken = CloudService.Instance.AccessTokenKeeper.Token;
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the stored certificate if it was retrieved within the last 24 hours; otherwise
        /// downloads it and stores it with the current UTC time, or clears both settings when the
        /// download fails. A certificate that downloads but cannot be parsed is still stored, and
        /// null is returned.
        /// </summary>
        private RSAParameters? GetAnalyticsPublicKey()
        {
            if (PersistentSettings.Instance.AnalyticsPublicKey != null &&
                PersistentSettings.Instance.AnalyticsPublicKeyRetrievalDate != null &&
                PersistentSettings.Instance.AnalyticsPublicKeyRetrievalDate.Value > DateTime.UtcNow.Subtract(new TimeSpan(24, 0, 0)))
            {
                return GenerateRsaKeyInfo(PersistentSettings.Instance.AnalyticsPublicKey);
            }

            byte[] x509Key = RetrieveAnalyticsPublicKey();
            if (x509Key == null)
            {
                PersistentSettings.Instance.AnalyticsPublicKeyRetrievalDate = null;
                PersistentSettings.Instance.AnalyticsPublicKey = null;
                return null;
            }

            PersistentSettings.Instance.AnalyticsPublicKeyRetrievalDate = DateTime.UtcNow;
            PersistentSettings.Instance.AnalyticsPublicKey = x509Key;
            return GenerateRsaKeyInfo(x509Key);
        }

        private byte[] RetrieveAnalyticsPublicKey()
        {
            try
            {
                WebClient webClient = new WebClient();
                string publicKeyUrl = string.Format(c_publicKeyUrlMask, CloudService.Instance.ServerDomain);
                StringBuilder publicKeyTxt = new StringBuilder(webClient.DownloadString(publicKeyUrl));
                publicKeyTxt.Replace("-----BEGIN CERTIFICATE-----", "");
                publicKeyTxt.Replace("-----END CERTIFICATE-----", "");
                // With the PEM markers removed, the line breaks left are ignored by
                // Convert.FromBase64String, giving the DER certificate bytes; any network or
                // format error returns null.
                byte[] publicKey = Convert.FromBase64String(publicKeyTxt.ToString());
                return publicKey;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Exports only the public RSA parameters. A key of another type leaves rsaKey null, and
        /// the resulting exception, like any parse error, yields null.
        /// </summary>
        private RSAParameters? GenerateRsaKeyInfo(byte[] x509key)
        {
            try
            {
                X509Certificate2 pubKey = new X509Certificate2(x509key);
                RSACryptoServiceProvider rsaKey = pubKey.PublicKey.Key as RSACryptoServiceProvider;
                return rsaKey.ExportParameters(false);
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
