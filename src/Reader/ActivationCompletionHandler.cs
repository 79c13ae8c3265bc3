/*
 * Holds a pair of callbacks, one run when activation succeeds and one given the error information
 * when it fails. Both are fixed at construction.
 */
using System;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.Reader
{
    public class ActivationCompletionHandler
    {
        public Action SuccessHandler
        {
            get { return m_successHandler; }
        }

        public Action<RmsdkErrorInformation<ActivationError>> FailureHandler
        {
            get { return m_failureHandler; }
        }

        private readonly Action m_successHandler;
        private readonly Action<RmsdkErrorInformation<ActivationError>> m_failureHandler;

        /// <summary>
        /// Neither callback is checked for null; each is stored as given.
        /// </summary>
        public ActivationCompletionHandler(Action successHandler, Action<RmsdkErrorInformation<ActivationError>> failureHandler)
        {
            m_successHandler = successHandler;
            m_failureHandler = failureHandler;
        }
    }
}
