namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Types of selected left panel in the document page
    /// </summary>
    public enum DocPageLeftPanel
    {
        /// <summary>
        /// Which side panel is open on the reading page, one at a time.
        /// </summary>
        Contents,
        Notes,
        BookInfo,
        Search
    }
}
