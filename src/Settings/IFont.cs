using System.Windows.Media;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// The font interface
    /// </summary>
    public interface IFont
    {
        #region Properties

        /// <summary>
        /// The name of the font.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The size to display this font. Can be different than the font's universal size.
        /// </summary>
        double DisplaySize { get; }

        /// <summary>
        /// The font family of this font.
        /// </summary>
        FontFamily FontFamily { get; }
        
        #endregion
    }
}
