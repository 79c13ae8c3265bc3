using System;

namespace Fennovan.JalsaVel.Interop
{
    /// <summary>
    /// Display element type. Values correspond to the RMSDK RMSDKDisplayElementType type.
    /// </summary>
    [Flags]
    public enum RmsdkDisplayElementType
    {
        /// <summary>
        /// Each value is a single bit, so types combine with bitwise OR; BodyRegion | Text gives 5.
        /// </summary>
        BodyRegion = 1,
        SideRegion = 2,
        Text = 4,
        Embed = 8,
        WalkEmbed = 16
    }
}
