/*
 * A margin range setting whose stored value is an index into s_marginSizes, from 0 to 12 with
 * default 1. MarginSize reads the size back through that index.
 */
namespace Fennovan.JalsaVel.Settings
{
    public class MarginSizeSetting : IndividualRangeSetting
    {
        private const int c_defaultSetting = 1;
        private static readonly int[] s_marginSizes = {10, 20, 30, 40, 50, 60, 70, 80, 90, 100, 110, 120, 130};

        /// <summary>
        /// The maximum follows the table length, so adding entries widens the allowed range.
        /// </summary>
        protected override int MaxValue
        {
            get { return s_marginSizes.Length - 1; }
        }
        protected override int MinValue
        {
            get { return 0; }
        }
        protected override int DefaultSetting
        {
            get { return c_defaultSetting; }
        }
        protected override string ElementName
        {
            get { return "marginSize"; }
        }
        public int MarginSize
        {
            get { return s_marginSizes[Setting]; }
        }
        /// <summary>
        /// Index 1 gives 20, and this is available without an instance.
        /// </summary>
        public static int DefaultMarginSize
        {
            get { return s_marginSizes[c_defaultSetting]; }
        }
    }
}
