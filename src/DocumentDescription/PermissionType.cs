namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Permissions the user has to select and display text. Values correspond exactly to the native type bfr::PermissionType.
    /// </summary>
    public enum PermissionType : uint
    {
        /// <summary>
        /// Values must stay equal to bfr::PermissionType, because the uint is read as the native
        /// value with no mapping.
        /// </summary>
        Display = 0,    //Selection and display of text
        Print   = 1,    //Printing of text
        Excerpt = 2,    //Coping and pasting text to somewhere else
        Borrow  = 3     //Loan of the document, described as viewing
    }
}
