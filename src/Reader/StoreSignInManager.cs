/*
 * Signs in to a store server in the background and holds navigation back until the outcome is
 * known. SignIn starts a task that posts the credentials to a configured URL and records the
 * attempted, signed-in and failed flags under a lock on this instance. NavigateWhenSignedIn starts
 * another task that takes the same lock, so it cannot read the flags in the middle of a request.
 * Navigation runs at once when no sign-in was attempted or the result is known. Otherwise the
 * action is stored and invoked when a sign-in finishes.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;


namespace Fennovan.JalsaVel.Reader
{
    public class StoreSignInManager
    {
        /// <summary>
        /// All three flags are reset together at the start of each sign-in request.
        /// </summary>
        private bool m_attemptedToSignIn;
        private bool m_isSignedIn = false;
        private bool m_signInFailed = false;
        private Action m_navigationAction;

        public void SignIn(string userId, string password)
        {
            string signInUrl = App.GetString("StoreSignInServerUrl");

            // Store is using a service that does not require signing in so we here just reinsure that we are signed in.
            if (string.IsNullOrEmpty(signInUrl))
            {
                // No request is made and m_attemptedToSignIn is left untouched, so this path never
                // holds navigation back.
                m_isSignedIn = true;
                return;
            }

            SignInParameters parameters = new SignInParameters(signInUrl, userId, password);
            // The work runs on a task, so SignIn returns before the request completes.
            Task working = new Task(InnerSignIn, parameters);
            working.Start();
        }

        private void InnerSignIn(object parameters)
        {
            SignInParameters signInParameters = parameters as SignInParameters;
            if (signInParameters == null)
            {
                throw new ArgumentException("StoreSignInManager.InnerSignIn() should always be called with valid SignInParameters object.", "parameters");
            }

            // The lock is held for the whole request, so a navigation task started meanwhile waits
            // and then sees a final state.
            lock (this)
            {
                m_attemptedToSignIn = true;
                m_isSignedIn = false;
                m_signInFailed = false;

                HttpWebResponse response = null;

                try
                {
                    HttpWebRequest webRequest = WebRequest.Create(signInParameters.Url) as HttpWebRequest;
                    webRequest.Proxy = WebRequest.GetSystemWebProxy();

                    webRequest.Method = "POST";

                    // Write the post data
                    Stream requestStream = webRequest.GetRequestStream();
                    // The user id and password fill placeholders {0} and {1} of a resource
                    // template, and the result is sent as UTF-8.
                    string content = string.Format(App.GetString("StoreSignInContent"),
                                                   signInParameters.UserId,
                                                   signInParameters.Password);
                    byte[] encodedContent = Encoding.UTF8.GetBytes(content);
                    requestStream.Write(encodedContent, 0, encodedContent.Length);
                    requestStream.Close();

                    response = webRequest.GetResponse() as HttpWebResponse;
                }
                catch (System.Exception)
                {
                    // Any exception counts as a failure, including error statuses, which
                    // HttpWebRequest reports by throwing. A stored navigation action still runs,
                    // so it is not left waiting.
                    m_signInFailed = true;
                    // Inform possible running navigation action when sign in is complete.
                    if (m_navigationAction != null)
                    {
                        m_navigationAction.Invoke();
                    }
                    return;
                }
                // Only a 200 status counts as signed in.
                if (response == null || response.StatusCode != HttpStatusCode.OK)
                {
                    m_signInFailed = true;
                }
                else
                {
                    m_isSignedIn = true;
                }
                if (response != null)
                {
                    response.Close();
                }

                // Inform possible running navigation action when sign in is complete.
                if (m_navigationAction != null)
                {
                    // The stored action runs on this background task while the lock is still held.
                    m_navigationAction.Invoke();
                }

            }
        }

        public void NavigateWhenSignedIn(Action navigationAction)
        {
            Task working = new Task(InnerNavigateWhenSignedIn, navigationAction);
            working.Start();
        }

        private void InnerNavigateWhenSignedIn(object navigationActionObj)
        {
            Action navigation = navigationActionObj as Action;
            if (navigation == null)
            {
                throw new ArgumentException("The parameter to StoreSignInManager.InnerNavigateWhenSignedIn() must be an Action.", "navigationActionObj");
            }

            lock (this)
            {
                // Proceeds when no sign-in was attempted or when it already has a result, success
                // or failure alike.
                if (!m_attemptedToSignIn || m_isSignedIn || m_signInFailed)
                {
                    // We don't need to sign in so we might as well proceed.
                    navigation.Invoke();
                }
                else
                {
                    // Kept for a later sign-in completion to invoke; a newer call replaces an
                    // earlier stored action.
                    m_navigationAction = navigation;
                }
            }
        }
    }
}
