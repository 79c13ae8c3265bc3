/*
 * Builds the fulfillment table of RMSDK errors: the constructor appends one entry per known RMSDK
 * code string to the inherited m_errorInfoList, pairing it with a FulfillmentError value and a
 * string key. It then sets the inherited m_genericError to an entry with an empty code and
 * FulfillmentError.GenericError. This class only fills those two fields and has no lookup of its
 * own.
 */
namespace Fennovan.JalsaVel.Interop
{
    /// <summary>
    /// A dictionary with information on fulfillment errors.
    /// </summary>
    public class FulfillmentErrorDictionary : RmsdkErrorDictionary<FulfillmentError>
    {
        /// <summary>
        /// Create the FulfillmentErrorDictionary.
        /// </summary>
        public FulfillmentErrorDictionary()
        {
            // Initialize RMSDK fulfillment errors.
            m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_ACT_NOT_READY", FulfillmentError.NotActivated, "FulfillmentErrorNotActivated"));
            // The enum value and the string key of each entry share one name stem, e.g.
            // WrongDeviceType and FulfillmentErrorWrongDeviceType; keep them paired when adding
            // codes.
            m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_LIC_WRONG_DEVICE_TYPE", FulfillmentError.WrongDeviceType, "FulfillmentErrorWrongDeviceType"));
            m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_ADEPT_NO_TOKEN", FulfillmentError.NoFulfillmentToken, "FulfillmentErrorNoFulfillmentToken"));
            m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_LIC_ALREADY_FULFILLED_BY_ANOTHER_USER", FulfillmentError.LicenseAlreadyFulfilledByAnotherUser, "FulfillmentErrorLicenseAlreadyFulfilledByAnotherUser"));
            m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_LIC_ALREADY_RETURNED", FulfillmentError.LicenseAlreadyReturned, "FulfillmentErrorLicenseAlreadyReturned"));
            m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_LIC_TOO_MANY_LOANS", FulfillmentError.TooManyLoans, "FulfillmentErrorTooManyLoans"));
            m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_NET_PROVIDER_ERROR", FulfillmentError.NetworkProviderError, "FulfillmentErrorNetworkProviderError"));
            m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_RMSERVICES_DATAFETCHFAILED", FulfillmentError.RmServicesDataFetchFailed, "FulfillmentErrorRmServicesDataFetchFailed"));
            m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_STREAM_ERROR", FulfillmentError.StreamError, "FulfillmentErrorStreamError"));
            m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_ADEPT_CORE_PASSHASH_NOT_FOUND", FulfillmentError.CorePassHashNotFound, "FulfillmentErrorCorePassHashNotFound"));
            // This code starts with W_ rather than E_, yet it is entered the same way as the error
            // codes.
            m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("W_ADEPT_CORE_WRONG_DEVICE", FulfillmentError.CoreWrongDevice, "FulfillmentErrorCoreWrongDevice"));
            // The expired-request code maps to LicenseServerProblem and its key, not to a value
            // named after expiry.
            m_errorInfoList.Add(new RmsdkErrorInformation<FulfillmentError>("E_ADEPT_REQUEST_EXPIRED", FulfillmentError.LicenseServerProblem, "FulfillmentErrorLicenseServerProblem"));
            // Create an "ugly" message for all other errors.
            m_genericError = new RmsdkErrorInformation<FulfillmentError>("", FulfillmentError.GenericError, "UnspecifiedFailureOnFulfillmentOrActivation");
        }
    }
}
