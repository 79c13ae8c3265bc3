namespace Fennovan.JalsaVel.Interop
{
    /// <summary>
    /// The error returned from Windows in response to an activation request. Maps to bfr::ActivationError.
    /// Values correspond exactly to the native type bfr::ActivationError.
    /// </summary>
    public enum ActivationError
    {
        /// <summary>
        /// Values must stay equal to bfr::ActivationError, so no entry may be renumbered or
        /// removed. Zero is the catch-all for any error without a dedicated code, and the trailing
        /// comments name the native constant each value matches.
        /// </summary>
        GenericError                       = 0,        //bfrMiscellaneousError
        TooManyActivations                 = 1,        //bfrTooManyActivations
        RequestExpired                     = 2,        //bfrRequestExpired
        SignInError                        = 3,        //bfrCannotSignInAccount
        AuthError                          = 4,        //bfrUnableToAuthenticate
    }
}
