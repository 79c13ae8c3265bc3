using System;

namespace Fennovan.JalsaVel.Interop
{
    /// <summary>
    /// Options for searching text within a document.
    /// </summary>
    [Flags]
    internal enum SearchFlags
    {
        /// <summary>
        /// Options combine as bits; MatchCase | WholeWord gives 5. None means a forward,
        /// case-insensitive search without wrapping.
        /// </summary>
        None = 0,
        MatchCase = 1,
        Back = 2,
        WholeWord = 4,
        Wrap = 8,
        IgnoreAccents = 16
    }
}
