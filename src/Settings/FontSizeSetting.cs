namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    ///     This class stores the font size setting for an "offset" from standard font size. 
    ///     This offset is currently applied in the C# based default font size for the ePub document.
    ///     We change the default font size instead of applying a CSS setting to take advantage of 
    ///     inheritance behavior and to not conflict with other potential CSS settings.
    /// </summary>
    public class FontSizeSetting : IndividualRangeSetting
    {
        #region Overrides of IndividualRangeSetting

        /// <summary>
        ///     The maximum value of this range setting.
        /// </summary>
        protected override int MaxValue
        {
            get
            {
                // Offset range: with a default size of 12, sizes run from 8 (at -4) to 40 (at 28).
                return 28;
            }
        }

        /// <summary>
        ///     The minimum value of this range setting.
        /// </summary>
        protected override int MinValue
        {
            get
            {
                return -4;
            }
        }

        /// <summary>
        ///     The default value of this setting.
        /// </summary>
        protected override int DefaultSetting
        {
            get
            {
                // Zero leaves the book's default size unchanged, and equals IsDefaultValue so it
                // need not be stored.
                return 0;
            }
        }

        /// <summary>
        ///     Name of the XML element containing the setting.
        /// </summary>
        protected override string ElementName
        {
            get
            {
                return @"fontSize";
            }
        }

        #endregion
    }
}
