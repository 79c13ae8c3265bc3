/*
 * Sends reading positions to a bookmark server as form-encoded POSTs and reads them back.
 * RegisterPageTurn keeps only the newest pending position in a lock-guarded container and arms a
 * 60-second timer. When the timer fires, or FlushPageTurn runs, InnerRegisterPageTurn takes and
 * clears that position, makes sure an access token exists, posts an "update" and queues the
 * server's save date on the book's content record. RetrieveLastPage does a synchronous "read"
 * instead. Both requests carry the token's user id, expiration and hmac and go to ServerDomain
 * plus a fixed path through GenerateCloudRequest.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Threading.Tasks;
using System.Timers;

using Fennovan.JalsaVel;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class CloudService
    {
        const string c_defaultCloudServer = "https://cloudsync.example/";
		const string c_cloudServerMask = "{0}cloud/bookmark";
        private const double c_pageTurnWindow = 60.0 * 1000.0; // time needs to be in milliseconds

        /// <summary>
        /// The shared instance; the constructor is public, so other instances, each with its own
        /// timer and pending state, can still exist.
        /// </summary>
        private static readonly CloudService s_instance = new CloudService();
        private static readonly DataContractJsonSerializer s_successStatusDeserializer = new DataContractJsonSerializer(typeof(PageResultToken));
        private static readonly DataContractJsonSerializer s_errorStatusDeserializer = new DataContractJsonSerializer(typeof(AnalyticsErrorStatus));
        
        private readonly AccessTokenKeeper m_accessTokenKeeper;
        private readonly PageTurnParametersContainer m_pageTurnParametersContainer;
        private readonly Timer m_pageTurnTimer;
        private string m_serverDomain;
        private SyncUploadWatcher m_syncUploadWatcher;

        #region Properties

        public static CloudService Instance
        {
            get { return s_instance; }
        }

        public AccessTokenKeeper AccessTokenKeeper
        {
            get { return m_accessTokenKeeper; }
        }

        /// <summary>
        /// Both the user's sync setting and app activation must hold. RegisterPageTurn,
        /// FlushPageTurn and CheckAnalyticsLogin return early when this is false; RetrieveLastPage
        /// does not check it.
        /// </summary>
        public bool IsEnabled
        {
            get { return Settings.PersistentSettings.Instance.SyncEnabled && Reader.App.Instance.Activator.IsActivated(); }
        }

		public string ServerDomain
		{
			get { return m_serverDomain; }
			set { m_serverDomain = value; }
		}

		/// <summary>
		/// The domain followed directly by "cloud/bookmark", so the domain needs its trailing
		/// slash; domain "d/" gives "d/cloud/bookmark".
		/// </summary>
		private string Server
		{
			get { return String.Format(c_cloudServerMask, m_serverDomain); }
		}

        #endregion

        #region Construction

        public CloudService()
        {
            m_accessTokenKeeper = new AccessTokenKeeper();
            m_serverDomain = c_defaultCloudServer;
            this.ResetCloudServer();
            m_pageTurnParametersContainer = new PageTurnParametersContainer();
            m_syncUploadWatcher = new SyncUploadWatcher();

            // AutoReset keeps its default, so the Elapsed handler disables the timer itself to
            // stop repeat firings; Elapsed runs on a thread-pool thread.
            m_pageTurnTimer = new Timer(c_pageTurnWindow);
            m_pageTurnTimer.Elapsed += InnerRegisterPageTurn;
        }

        #endregion

        #region Interface

        /// <summary>
        /// Reads the stored server index on each call, so a changed setting applies only after this
        /// runs again; with no index the built-in domain is used.
        /// </summary>
        public void ResetCloudServer()
        {
            int? serverIndex = Settings.PersistentSettings.Instance.AnalyticsServerIndex;
            m_serverDomain = serverIndex.HasValue ? Settings.AppSettings.GetCloudServer(serverIndex.Value) : c_defaultCloudServer;
        }

        /// <summary>
        /// The request stream is opened and the body is written here, before the caller calls
        /// GetResponse to send it and read the reply.
        /// </summary>
        static public HttpWebRequest GenerateCloudRequest(string server, CloudParameterSet parameters)
        {
            WebRequest webRequest = WebRequest.Create(server);
            HttpWebRequest request = webRequest as HttpWebRequest;

            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            Stream streamOut = request.GetRequestStream();

            byte[] dataOut = parameters.GeneratePostData();
            streamOut.Write(dataOut, 0, dataOut.Length);
            streamOut.Close();

            return request;
        }
        #endregion

        #region Analytics

        /// <summary>
        /// Does nothing when sync is disabled or a token is already held; otherwise it asks the
        /// keeper for a new one.
        /// </summary>
        public void CheckAnalyticsLogin()
        {
            if (!Instance.IsEnabled)
            {
                return;
            }
            
            if (m_accessTokenKeeper.Token != null)
            {
                return;
            }
            
            m_accessTokenKeeper.RenewToken();
        }

        /// <summary>
        /// InnerRegisterPageTurn checks this flag after the body is written and before the reply is
        /// read. Each send clears the flag first, so setting it before a send starts does not stop
        /// that send.
        /// </summary>
        public void SetShouldCancelSyncUpload()
        {
            m_syncUploadWatcher.SetShouldCancelSyncUpload();
        }

        /// <summary>
        /// Runs on a thread-pool task; the stored analytics files are erased before the token is
        /// reset.
        /// </summary>
        public void ResetDefaultAccount()
        {
            var task = new Task(InnerResetDefaultAccount);
            task.Start();
        }

        void InnerResetDefaultAccount()
        {
            AnalyticsEngine.Instance.EraseAllAnalyticsFiles();
            this.AccessTokenKeeper.ResetToken();
        }

        #endregion

        #region Synchronization
        
        /// <summary>
        /// Nothing is sent here. A later call before the timer fires replaces the earlier
        /// parameters, so only the newest position of a burst of turns reaches the server. Each
        /// call makes a new AnalyticsDataContainer, which is used only if the send has to renew the
        /// token.
        /// </summary>
        public void RegisterPageTurn(double location, CloudSyncBookIdentifier cloudSyncBookIdentifier, string cfi, string title, double bookEndLocation, ContentRecord contentRecord)
        {
            if (!IsEnabled)
                return;
            
            var analyticsDataContainer = new AnalyticsDataContainer();

            var newParams = new PageTurnParameters(location, cloudSyncBookIdentifier, cfi, title, bookEndLocation, analyticsDataContainer, contentRecord);
            
            // Modify the standing page turn parameters in an atomic context
            lock (m_pageTurnParametersContainer)
            {
                // Always update to the latest content record, so the server timestamps get stored in the proper file location
                m_pageTurnParametersContainer.PageTurnParameters = newParams;
            }

            // Start the timer
            m_pageTurnTimer.Enabled = true;
        }

        /// <summary>
        /// Sends the pending position now on a thread-pool task instead of waiting for the timer;
        /// if nothing is pending, the task returns at once.
        /// </summary>
        public void FlushPageTurn()
        {
            if (!IsEnabled)
            {
                return;
            }

            var task = new Task(this.InnerRegisterPageTurnAdapter);
            task.Start();
        }

        /// <summary>
        /// Lets the timer handler run as a Task; the handler ignores both arguments.
        /// </summary>
        private void InnerRegisterPageTurnAdapter()
        {
            this.InnerRegisterPageTurn(null, null);
        }

        ///////////////////////////////////////////////////////////////////////////////
        // This is the main dispatch point for synchronization to the cloud.
        private void InnerRegisterPageTurn(object source, ElapsedEventArgs e)
        {
            // "Shutdown" the timer.
            m_pageTurnTimer.Enabled = false;
            
            // Clearing the flag at the start of the send means only a SetShouldCancelSyncUpload
            // made during this send can stop it.
            m_syncUploadWatcher.ResetShouldCancelSyncUpload();

            PageTurnParameters pageTurnParameters = null;

            // Get the standing page turn parameters and atomically reset to null to prevent a race condition by a subsequent turn
            lock (m_pageTurnParametersContainer)
            {
                pageTurnParameters = m_pageTurnParametersContainer.PageTurnParameters;
                
                m_pageTurnParametersContainer.PageTurnParameters = null;
            }
            
            // if we didn't actually get a parameters, we are done
            if (pageTurnParameters == null)
                return;

            // Check to see if we have a valid token. If not, call to renew the token. This handles a potential race condition.
            if (m_accessTokenKeeper.Token == null)
            {
                // Renewal blocks on this background thread. If it still yields no token, the taken
                // parameters are dropped, because the container was already cleared.
                m_accessTokenKeeper.SyncRenewToken(pageTurnParameters.AnalyticsDataContainer);

                if (m_accessTokenKeeper.Token == null)
                {
                    return;
                }
            }

            // Location and BookEndLocation use ToString in the current culture; CloudParameter
            // URL-escapes each value, but the names stay as written.
            var cloudParams = new CloudParameterSet(new List<CloudParameter>()
			    {
				    new CloudParameter("userId", m_accessTokenKeeper.Token.UserId),
				    new CloudParameter("expiration", m_accessTokenKeeper.Token.Expiration),
				    new CloudParameter("hmac", m_accessTokenKeeper.Token.Hmac),
				    new CloudParameter("operation", "update"),
				    new CloudParameter("bookmark", pageTurnParameters.Location.ToString()),
				    new CloudParameter("hash", pageTurnParameters.CloudSyncBookIdentifier.Identifier),
				    new CloudParameter("deviceName", System.Environment.MachineName),
				    new CloudParameter("accountName", Reader.App.GetString("AnalyticsAccount")),
				    new CloudParameter("cfi", pageTurnParameters.Cfi),
				    new CloudParameter("userBookTitle", pageTurnParameters.Title),
				    new CloudParameter("bookEndLocation", pageTurnParameters.BookEndLocation.ToString())
			    }.ToArray());

            try
            {
                // The body is already written here, so a cancel seen now only skips reading the
                // reply; any exception on this path drops the page turn without a retry.
                HttpWebRequest updateRequest = CloudService.GenerateCloudRequest(this.Server, cloudParams);

                if (m_syncUploadWatcher.ShouldCancelSyncUpload)
                {
                    return;
                }

                using (var response = updateRequest.GetResponse() as HttpWebResponse)
                {
                    var responseStream = response.GetResponseStream();

                    // The save date is queued and the record saved only when the book has a
                    // content record with private data; otherwise the reply is read and discarded.
                    var status = s_successStatusDeserializer.ReadObject(responseStream) as PageResultToken;

                    // We have a valid status response to account for
                    if (status != null)
                    {
                        // If it has been associated with a particular book, update the save date there
                        if (pageTurnParameters.ContentRecord != null && pageTurnParameters.ContentRecord.PrivateData != null)
                        {
                            pageTurnParameters.ContentRecord.PrivateData.TimestampQueue.EnqueueTimestamp(status.SaveDate);
                            pageTurnParameters.ContentRecord.Save();
                        }
                    }
                    else
                    {
                        var errorDeserialized = s_errorStatusDeserializer.ReadObject(responseStream);
                    }
                }
            }
            // an exception means that there is a connectivity problem -- do nothing
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Returns the parsed reply, or null when no PageResultToken comes back or the request
        /// throws. A current token is required: the parameters are built before the try, so a null
        /// token throws to the caller.
        /// </summary>
        public PageResultToken RetrieveLastPage(CloudSyncBookIdentifier cloudSyncBookIdentifier, string cfi)
        {
            var cloudParams = new CloudParameterSet(new List<CloudParameter>()
				{
					new CloudParameter("userId", m_accessTokenKeeper.Token.UserId),
					new CloudParameter("expiration", m_accessTokenKeeper.Token.Expiration),
					new CloudParameter("hmac", m_accessTokenKeeper.Token.Hmac),
					new CloudParameter("operation", "read"),
					new CloudParameter("hash", cloudSyncBookIdentifier.Identifier),
					new CloudParameter("accountName", Reader.App.GetString("AnalyticsAccount")),
					new CloudParameter("cfi", cfi)
				}.ToArray());

            try
            {
                HttpWebRequest readRequest = CloudService.GenerateCloudRequest(Server, cloudParams);
                using (var response = readRequest.GetResponse() as HttpWebResponse)
                {
                    var status = s_successStatusDeserializer.ReadObject(response.GetResponseStream()) as PageResultToken;

                    // Valid status response
                    if (status != null)
                    {
                        return status;
                    }

                    // We received an error
                    var errorDeserialized = s_errorStatusDeserializer.ReadObject(response.GetResponseStream());
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
