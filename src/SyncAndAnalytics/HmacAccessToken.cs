using System;

using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// Server-issued credentials, mirrored in persistent settings so they survive restarts.
    /// </summary>
    public class HmacAccessToken
    {
        private readonly string m_userId;
        private readonly string m_hmac;
        private readonly string m_expirationString;
        // m_expiration is just m_expirationString in DateTime format (for comparison with DateTime.UtcNow)
        private readonly DateTime m_expiration;
        private string m_refreshToken;
        
        public string UserId 
        {
            get { return m_userId; }
        }
        
        public string Hmac
        {
            get { return m_hmac; }
        }
        
        public string Expiration
        {
            get { return m_expirationString; }
        }
        
        public string RefreshToken
        {
            get { return m_refreshToken; }
        }

        // false if this access token has expired
        public bool IsValid
        {
            // The expiry moment itself still counts as valid.
            get { return DateTime.UtcNow <= m_expiration; }
        }

        // Private because all instantiation for this class needs to go through one of:
        //  * CreateNewInstance(AnalyticsAccessToken)
        //  * RetrieveCurrentInstance()
        // Those instantiation functions then handle all persistence issues that we have.
        private HmacAccessToken(string userId, string hmac, string refreshToken, string expiration)
        {
            m_userId = userId;
            m_hmac = hmac;
            // The refresh token may be empty, but it needs to be non-null to avoid odd problems downstream.
            m_refreshToken = refreshToken;
            m_expirationString = expiration;

            // Expiration must be integer milliseconds since the Unix epoch; other text throws
            // ArgumentException.
            long expirationAsLong;
            
            if (!long.TryParse(m_expirationString, out expirationAsLong))
            {
                throw new ArgumentException("The \"expiration\" parameter in the constructor of HmacAccessToken cannot be parsed as a long.");
            }
            
            // Convert milliseconds since January 1, 1970 (m_expirationString) to DateTime.
            m_expiration = AppSettings.UnixEpoch.AddMilliseconds(expirationAsLong);
        }

        // Create fresh/new access token, stores it in persistent settings, and returns it
        public static HmacAccessToken CreateNewInstance(AnalyticsAccessToken analyticsAccessToken)
        {
            // New acceess tokens entail these actions: 
            //  * Extracting the fields the AnalyticsAccessToken into local variables
            string userId = analyticsAccessToken.UserId;
            string hmac = analyticsAccessToken.Hmac;
            string refreshToken = analyticsAccessToken.RefreshToken;
            string expiration = analyticsAccessToken.Expiration;
            
            //  * Saving the values of the access token into persistent settings
            PersistentSettings.Instance.AnalyticsAccessUserId = userId;
            PersistentSettings.Instance.AnalyticsAccessHmac = hmac;
            PersistentSettings.Instance.AnalyticsRefreshToken = refreshToken;
            PersistentSettings.Instance.AnalyticsAccessLoginExpiration = expiration;
            
            //  * Storing the currently instantiated access token in a local variable.
            var accessToken = new HmacAccessToken(userId, hmac, refreshToken, expiration);

            //  * return the access token
            return accessToken;
        }

        // Checks if there is an access token in persistent settings, and if so
        // instantiates and returns it
        public static HmacAccessToken RetrieveCurrentInstance()
        {
            string userId = PersistentSettings.Instance.AnalyticsAccessUserId;
            string hmac = PersistentSettings.Instance.AnalyticsAccessHmac;
            string refreshToken = PersistentSettings.Instance.AnalyticsRefreshToken;
            string expiration = PersistentSettings.Instance.AnalyticsAccessLoginExpiration;

            // If any of the necessary fields were never set, we don't have an access token. 
            if (String.IsNullOrEmpty(userId) || String.IsNullOrEmpty(hmac) || String.IsNullOrEmpty(refreshToken) || String.IsNullOrEmpty(expiration))
            {
                return null;
            }
            
            // Since the HmacAccessToken constructor can throw an exception, we wrap it in a try-catch:
            try
            {
                // Instantiate and return the access token
                return new HmacAccessToken(userId, hmac, refreshToken, expiration);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // Clears all access-token-related fields in persistent settings
        public static void ClearCurrentInstance()
        {
            // All four fields are set to empty, which RetrieveCurrentInstance reads as no token.
            PersistentSettings.Instance.AnalyticsRefreshToken = String.Empty;
            PersistentSettings.Instance.AnalyticsAccessUserId = String.Empty;
            PersistentSettings.Instance.AnalyticsAccessHmac = String.Empty;
            PersistentSettings.Instance.AnalyticsAccessLoginExpiration = String.Empty;
        }

        // Updates refresh token to empty both in persistent memory and in this instance of the token
        public void ResetRefreshToken()
        {
            // The cleared refresh token is kept both in this instance and in settings.
            m_refreshToken = String.Empty;
            PersistentSettings.Instance.AnalyticsRefreshToken = String.Empty;
        }
    }
}
