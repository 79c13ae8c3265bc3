namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// Book file formats.
    /// </summary>
    public enum AnalyticsFileFormat
    {
        /// <summary>
        /// File format reported in book analytics; the two EPUB versions are counted separately.
        /// </summary>
        Pdf,
        EPub2,
        Epub3
    }
}
