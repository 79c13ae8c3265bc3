namespace Fennovan.JalsaVel.Interop
{
    ///<summary>
    /// When book loading has completed, we receive a result that indicates whether it was successful, unsucessful, or if it returned a warning.
    /// A warning occurs when the number of pages in the ASCM response (the new permission) is different than the last cached version.
    /// This likely indicates that a new tab key is in effect, or that the book has been deactivated and redownloaded.
    /// In the warning case you can still open the book.
    /// Values correspond exactly to the native type bfr::DocumentLoadResult.
    ///</summary>
    public enum DocLoadResult
    {
        ///<summary>
        /// Used to reset the result between book openings.
        ///</summary>
        NotLoadedYet                       = 0,
        
        ///<summary>
        /// The book fully loaded correctly.
        ///</summary>
        SuccessfullyLoaded                 = 1,
        
        ///<summary>
        /// The book could not be loaded; see <see cref="DocLoadError"/> for the specific cause.
        ///</summary>
        LoadError                          = 2,
        
        ///<summary>
        /// Could not load the .PDB because the file is locked by another application or books process.
        ///</summary>
        LockedFile                         = 3
    }
}
