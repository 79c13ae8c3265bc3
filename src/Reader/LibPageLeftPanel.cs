namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Types of selected left panel in the library page
    /// </summary>
    public enum LibPageLeftPanel
    {
        /// <summary>
        /// The library's side panel currently has only this one kind.
        /// </summary>
        NowReading
    }
}
