using System.IO;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    ///     This is a base setting that handles an integer setting within a range.
    /// </summary>
    public abstract class IndividualRangeSetting : IndividualSetting<int>
    {
        /// <summary>
        ///     The maximum value of this range setting.
        /// </summary>
        protected abstract int MaxValue { get; }

        /// <summary>
        ///     The minimum value of this range setting.
        /// </summary>
        protected abstract int MinValue { get; }

        // True if the setting is at its minimum, false otherwise.
        public bool IsSettingAtMin
        {
            get
            {
                // Compares with Setting after clamping, so it holds even when an out-of-range
                // value was assigned.
                return Setting == MinValue;
            }
        }

        // True if the setting is at its maximum, false otherwise.
        public bool IsSettingAtMax
        {
            get
            {
                return Setting == MaxValue;
            }
        }

        /// <summary>
        ///    The current setting.
        /// </summary>
        public override int Setting
        {
            get
            {
                return base.Setting;
            }

            // Assigning clamps silently: with a range of -4 to 28, setting 30 stores 28 and -10
            // stores -4.
            set
            {
                // Check to see if the value is out of of bounds.
                if (value < MinValue)
                {
                    base.Setting = MinValue;
                }
                else if (value > MaxValue)
                {
                    base.Setting = MaxValue;
                }
                else
                {
                    base.Setting = value;
                }
            }
        }

        /// <summary>
        /// Sees if value is the default value that we can discard.
        /// </summary>
        /// <param name="value">
        /// The value to check.
        /// </param>
        /// <returns>
        /// True if value is the default value, false otherwise.
        /// </returns>
        protected override bool IsDefaultValue(int value)
        {
            return value == DefaultSetting;
        }

        /// <summary>
        ///     Converts a setting from a string.
        /// </summary>
        /// <param name="valueStr">
        ///     The stringified setting that was read from XML.
        /// </param>
        /// <returns>
        ///     The setting converted from string.
        /// </returns>
        protected override int ConvertFromString(string valueStr)
        {
            int result;
            // Unlike the setter, reading rejects bad input: text that is not an integer throws
            // instead of falling back.
            if (!int.TryParse(valueStr, out result))
            {
                throw new InvalidDataException("IndividualRangeSetting requires an integer value");
            }
            // Out-of-range stored values throw instead of clamping, so a hand-edited file with 50
            // fails to load.
            if (result < MinValue || result > MaxValue)
            {
                throw new InvalidDataException(string.Format("This IndividualRangeSetting requires a value between {0} and {1}, inclusive.", MinValue, MaxValue));
            }

            return result;
        }

        /// <summary>
        ///     Converts the setting to a string.
        /// </summary>
        /// <param name="value">
        ///   The setting to convert.
        /// </param>
        /// <returns>
        ///   The setting converted to string.
        /// </returns>
        protected override string ConvertToString(int value)
        {
            // Uses the current culture's integer format, which int.TryParse reads back.
            return "" + value;
        }
    }
}
