/*
 * Zoom modes: two fit modes, four numbered levels, then Custom, implicitly numbered 0 to 6.
 */
namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Zoom mode
    /// </summary>
    public enum ZoomModes
    {
        FitToPage,
        FitToWidth,
        ZoomLevel0,
        ZoomLevel1,
        ZoomLevel2,
        ZoomLevel3,
        Custom
    }
}
