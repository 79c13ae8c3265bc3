namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// Enum that contains all of the text alignment options.
    /// </summary>
    public enum TextAlignment
    {
        /// <summary>
        /// Default leaves the book's own alignment in place; the others set it.
        /// </summary>
        Default,
        Center,
        Left,
        Right,
        Justify,
    }
}
