namespace Fennovan.JalsaVel.Interop
{
    /// <summary>
    /// Highlight Types.
    /// </summary>
    public enum HighlightType
    {
        /// <summary>
        /// Values run from zero in order, so NumHighlightTypes equals the count of real types, four
        /// here. It can size arrays indexed by type, so new types go before it.
        /// </summary>
        None,
        Selection,
        Active,
        Annotation,
        // NOTE: this has to be the last one
        NumHighlightTypes
    }
}
