namespace Fennovan.JalsaVel.Interop
{
    /// <summary>
    /// The error returned from Windows in response to a rights request. Maps to bfr::FulfillmentError.
    /// Values correspond exactly to the native type bfr::FulfillmentError.
    /// </summary>
    public enum FulfillmentError
    {
        /// <summary>
        /// Values must stay equal to bfr::FulfillmentError, so the numbers must not shift when an
        /// entry is added or moved. Zero is the generic failure. The trailing comments name the
        /// native constant each value matches and tell the plain rights errors apart from the Core
        /// and Google ones. A new native code has to get the same number here, added at the end.
        /// </summary>
        GenericError                       = 0,        //bfrFulfillmentGenericError
        NotActivated                       = 1,        //bfrFulfillmentNotActivated
        WrongDeviceType                    = 2,        //bfrFulfillmentWrongDevice
        NoFulfillmentToken                 = 3,        //bfrFulfillmentNoFulfillmentToken
        LicenseAlreadyFulfilledByAnotherUser = 4,        //bfrFulfillmentAlreadyByAnother
        LicenseAlreadyReturned             = 5,        //bfrFulfillmentAlreadyReturned
        TooManyLoans                       = 6,        //bfrFulfillmentTooManyLoans
        NetworkProviderError               = 7,        //bfrFulfillmentNetworkProviderError
        RmServicesDataFetchFailed          = 8,        //bfrFulfillmentRMSDKDataFetchFailed
        StreamError                        = 9,        //bfrFulfillmentStreamError
        CorePassHashNotFound               = 10,       //bfrCorePassHashNotFound
        GoogleDeviceLimitReached           = 11,       //bfrGooglePassLimitReached
        GenericGoogleError                 = 12,       //bfrGoogleGenericError
        CoreWrongDevice                    = 13,       //bfrCoreWrongDevice
        LicenseServerProblem               = 14        //bfrCoreLicenseServerProblem
    }
}
