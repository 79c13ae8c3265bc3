/*
 * Keeps the current HmacAccessToken for the cloud analytics service and renews it when it is
 * missing or no longer valid. RenewToken queues SyncRenewToken on a task. InnerRenewToken tries
 * the stored refresh token first and falls back to a full login built from the device's activation
 * credentials, while RetrieveAccessToken sends the request and replaces the stored token on
 * success. A successful renewal records a login analytics event, and token changes after
 * construction happen while locked on the keeper.
 */
using System;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class AccessTokenKeeper
    {
        private static readonly DataContractJsonSerializer s_accessTokenDeserializer;
        private static readonly DataContractJsonSerializer s_errorStatusDeserializer;

        private HmacAccessToken m_token;

        /// <summary>
        /// Returns null for an invalid token, so callers only see a token whose IsValid was true at
        /// the time of the check.
        /// </summary>
        public HmacAccessToken Token
        {
            get
            {
                if (m_token == null || !m_token.IsValid)
                {
                    return null;
                }
                return m_token;
            }
        }

        static AccessTokenKeeper()
        {
            s_accessTokenDeserializer = new DataContractJsonSerializer(typeof(AnalyticsAccessToken));
            s_errorStatusDeserializer = new DataContractJsonSerializer(typeof(AnalyticsErrorStatus));
        }

        /// <summary>
        /// Starts from whatever HmacAccessToken.RetrieveCurrentInstance returns, which may be null.
        /// </summary>
        public AccessTokenKeeper()
        {
            m_token = HmacAccessToken.RetrieveCurrentInstance();
        }

        public void ResetToken()
        {
            lock (this)
            {
                HmacAccessToken.ClearCurrentInstance();
                m_token = null;
            }
        }

        /// <summary>
        /// Returns immediately without a result; callers see a new token only through Token once
        /// the task has finished.
        /// </summary>
        public void RenewToken()
        {
            AnalyticsDataContainer container = new AnalyticsDataContainer();
            Task task = new Task(SyncRenewToken, container);
            task.Start();
        }

        /// <summary>
        /// An event is added only when InnerRenewToken actually fetched a new token, not when the
        /// current one was still valid or renewal failed.
        /// </summary>
        public void SyncRenewToken(object dataContainerObj)
        {
            AnalyticsDataContainer dataContainer = dataContainerObj as AnalyticsDataContainer;
            if (dataContainer == null)
            {
                throw new ArgumentException("AccessToken.SyncRenewToken() can only be called with an \"AnalyticsDataContainter\" object as parameter.");
            }
            else if (InnerRenewToken())
            {
                CloudLoginAnalyticsEvent analyticsEvent = new CloudLoginAnalyticsEvent();
                dataContainer.AnalyticsEvent = analyticsEvent;
                AnalyticsEngine.Instance.SyncAddAnalyticsEvent(dataContainer, false);
            }
        }

        private bool InnerRenewToken()
        {
            lock (this)
            {
                // A still-valid token is kept and reported as no renewal, so no login event is
                // recorded.
                if (m_token != null && m_token.IsValid)
                {
                    return false;
                }

                try
                {
                    // The refresh token is tried first; if that fails it is cleared before the
                    // fallback, so a later attempt goes straight to a full login.
                    if (m_token != null && !string.IsNullOrEmpty(m_token.RefreshToken))
                    {
                        if (RetrieveAccessToken(GenerateParametersForRefreshLogin()))
                        {
                            return true;
                        }
                        m_token.ResetRefreshToken();
                    }
                    return RetrieveAccessToken(GenerateParametersForFirstLogin());
                }
                catch(Exception)
                {
                    return false;
                }
            }
        }

        private bool RetrieveAccessToken(CloudParameterSet parameters)
        {
            try
            {
                // Any exception here, such as a WebException for an error HTTP status, becomes
                // false and leaves the stored token unchanged.
                HttpWebRequest httpRequest = CloudService.GenerateCloudRequest(Reader.App.GetString("AnalyticsLoginUrl"), parameters);
                using (HttpWebResponse response = httpRequest.GetResponse() as HttpWebResponse)
                {
                    AnalyticsAccessToken accessToken = s_accessTokenDeserializer.ReadObject(response.GetResponseStream()) as AnalyticsAccessToken;
                    if (accessToken != null)
                    {
                        m_token = HmacAccessToken.CreateNewInstance(accessToken);
                        return true;
                    }
                    else
                    {
                        s_errorStatusDeserializer.ReadObject(response.GetResponseStream());
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

        }

        private CloudParameterSet GenerateParametersForFirstLogin()
        {
            ActivationCredentials credentials = ActivationCredentials.GetDefaultCredential();
            if (credentials == null)
            {
                throw new InvalidOperationException("Somehow we tried to log in the Cloud Service even though this device has not been activated");
            }
            else
            {
                CloudParameter[] parameters = { new CloudParameter("adobe_data", credentials.GenerateLoginString()) };
                return new CloudParameterSet(parameters);
            }
        }

        private CloudParameterSet GenerateParametersForRefreshLogin()
        {
            CloudParameter[] parameters = { new CloudParameter("refreshToken", m_token.RefreshToken) };
            return new CloudParameterSet(parameters);
        }
    }
}
