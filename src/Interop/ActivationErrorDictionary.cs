/*
 * Registers the activation error codes this dictionary can recognise. Each entry pairs a code
 * string with an ActivationError value and a third string key, and all four go into the inherited
 * m_errorInfoList. A separate generic entry is kept apart from that list.
 */
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.Interop
{
    public class ActivationErrorDictionary : RmsdkErrorDictionary<ActivationError>
    {
        public ActivationErrorDictionary()
        {
            // Entries are added in this order, and each code string appears only once.
            m_errorInfoList.Add(new RmsdkErrorInformation<ActivationError>("E_ACT_TOO_MANY_ACTIVATIONS",
                                                                           ActivationError.TooManyActivations,
                                                                           "ActivationErrorTooManyActivations"));

            m_errorInfoList.Add(new RmsdkErrorInformation<ActivationError>("E_ADEPT_REQUEST_EXPIRED",
                                                                           ActivationError.RequestExpired,
                                                                           "ActivationErrorRequestExpired"));

            m_errorInfoList.Add(new RmsdkErrorInformation<ActivationError>("E_ADEPT_SIGNIN_ERROR",
                                                                           ActivationError.SignInError,
                                                                           "ActivationErrorSignInError"));

            m_errorInfoList.Add(new RmsdkErrorInformation<ActivationError>("E_AUTH_FAILED",
                                                                           ActivationError.AuthError,
                                                                           "ActivationErrorAuthError"));

            // The generic entry sits in m_genericError rather than the list. It pairs
            // ActivationError.GenericError with its own key, and its code string is empty.
            m_genericError = new RmsdkErrorInformation<ActivationError>(
                string.Empty,
                ActivationError.GenericError,
                "UnspecifiedFailureOnFulfillmentOrActivation");
        }
    }
}
