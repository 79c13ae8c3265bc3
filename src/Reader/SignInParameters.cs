/*
 * Holds the values for one store sign-in request, HTML-encoding the user id and password once at
 * construction.
 */
namespace Fennovan.JalsaVel.Reader
{
    public class SignInParameters
    {
        private readonly string m_url; 
        private readonly string m_userId;
        private readonly string m_password;

        public string Url
        {
            get { return m_url; }
        }
        
        public string UserId
        {
            get { return m_userId; }
        }

        public string Password
        {
            get { return m_password; }
        }

        public SignInParameters(string url, string userId, string password)
        {
            m_url = url;
            // The credentials are formatted into a request template later, so "a&b" is stored as
            // "a&amp;b". The URL is kept as given.
            m_userId = System.Net.WebUtility.HtmlEncode(userId);
            m_password = System.Net.WebUtility.HtmlEncode(password);
        }
    }
}
