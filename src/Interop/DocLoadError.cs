namespace Fennovan.JalsaVel.Interop
{
    ///<summary>
    /// What kind of error occurred while trying to load the document. All enums here relate to the <see cref="DocLoadResult.LoadError"/> error.
    /// Values correspond exactly to the native type bfr::DocumentLoadResult.
    ///</summary>
    public enum DocLoadError
    {

        ///<summary>
        /// Could not load .pdb file because text/image are present but there is no password hash stored in the prefs.
        /// This can happen if the prefs file is accidently deleted.
        ///</summary>
        PassHashRequired                   = 0,

        ///<summary>
        /// The PDB is encrypted and no encryption key or adobe user is available, meaning the book can't be opened. E.g. need to sign in.
        ///</summary>
        PasswordRequired                   = 1,

        ///<summary>
        /// ASCM file doesn't have a license. Can't decrypt. Invalid ASCM.
        ///</summary>
        NoLicensePresent                   = 2,

        ///<summary>
        /// ASCM file has a license, but it's not for the current device/account combination. 
        /// You have to change accounts or deactivate, or you don't have permission.
        ///</summary>
        NoValidLicense                     = 3,

        ///<summary>
        /// Passes the info from a "right" in the "licenseToken" element of the license which may be .
        /// Certain Google Books rentals will supply info in this attribute, stating that the license (ASCM file) returned by the loan service is now invalid.
        ///</summary>
        LoanExpired                        = 4,

        ///<summary>
        /// ASCM license is OK, decrypts to valid XML. But there are no any/null loan tokens in that XML file. Bad ASCM data.
        ///</summary>
        LoanTokensNotPresent               = 5,

        ///<summary>
        ///Decrypted ASCM, but there is no loan element matching the fulfillment token (wrapper["ASCM"]["entLic"]["fulfillment"]["owner"]) from the .epub file. Bad ASCM data.
        ///</summary>
        LoanTokenNotFound                  = 6,

        ///<summary>
        ///Decrypted ASCM, and there is a loan element, but the loan does not match the expected license. No matching licenseServiceUrl element. Bad ASCM data.
        ///</summary>
        LoanNotOnRecord                    = 7,

        ///<summary>
        /// Decrypted XML for ASCM file, but there is no data about what Account we need to authorize for this laon.
        ///</summary>
        AddAccountRequired                 = 8,

        ///<summary>
        /// ZIP package has a bad reference.
        ///</summary>
        PackageBadReference                = 9,

        ///<summary>
        /// ZIP package has a missing attribute.
        ///</summary>
        PackageMissingAttribute            = 10
    }
}
