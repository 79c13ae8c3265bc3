namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// The document library ordering
    /// </summary>
    public enum DocumentLibraryOrder
    {
        /// <summary>
        /// Sort keys for the library list, passed to ILibraryPage.UpdateBookOrder as old and new
        /// order.
        /// </summary>
        ByTitle,
        ByAuthor,
        ByAddedDate,
        ByExpiredDate
    }
}
