/*
 * A line-spacing range setting from 1 to 10, default 5, stored under "lineSpacing" and written out
 * as a CSS line-height percentage.
 */
namespace Fennovan.JalsaVel.Settings
{
    public class LineSpacingSetting : IndividualRangeSetting, ICssSetting
    {
        protected override int MaxValue
        {
            get { return 10; }
        }
        protected override int MinValue
        {
            get { return 1; }
        }
        protected override int DefaultSetting
        {
            get { return 5; }
        }
        protected override string ElementName
        {
            get { return "lineSpacing"; }
        }
        public string CreateCssString()
        {
            // Below 5, each step adds 5 percent starting from 75 (1 gives 80, 4 gives 95). From 5
            // up, each step is 20 percent (5 gives 100, 10 gives 200).
            float lineSpacing = Setting;
            if (lineSpacing < 5)
            {
                lineSpacing = lineSpacing * 5 + 75;
            }
            else
            {
                lineSpacing *= 20;
            }
            return "line-height: " + lineSpacing + "%;\n";
        }
    }
}
