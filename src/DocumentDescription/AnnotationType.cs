/*
 * Annotation kinds, each pinned to an explicit integer value from 0 to 2.
 */
namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Annotation Type
    /// </summary>
    public enum AnnotationType
    {
        Bookmark  = 0,
        Note      = 1,
        Highlight = 2
    }
}
