/*
 * Stores the text alignment preference as its integer enum value and turns it into a CSS
 * text-align declaration. A static table maps each TextAlignment value to its CSS keyword by
 * index. Parsing rejects text that is not a number and numbers outside the enum's count.
 */
using System;
using System.IO;


namespace Fennovan.JalsaVel.Settings
{
    public class TextAlignmentSetting : IndividualSetting<TextAlignment>, ICssSetting
    {
        private static readonly String[] s_textAlignmentCssStrings;


        protected override TextAlignment DefaultSetting
        {
            get { return TextAlignment.Default; }
        }

        protected override string ElementName
        {
            get { return @"textAlignment"; }
        }

        

        static TextAlignmentSetting()
        {
            // The table is sized by the number of enum names and indexed by each value's integer.
            // Slots for values not assigned below stay null.
            s_textAlignmentCssStrings = new String[Enum.GetNames(typeof (TextAlignment)).Length];
            s_textAlignmentCssStrings[(int) TextAlignment.Center] = @"center";
            s_textAlignmentCssStrings[(int) TextAlignment.Left] = @"left";
            s_textAlignmentCssStrings[(int) TextAlignment.Right] = @"right";
            s_textAlignmentCssStrings[(int) TextAlignment.Justify] = @"justify";
        }


        protected override bool IsDefaultValue(TextAlignment value)
        {
            return value == DefaultSetting;
        }

        protected override TextAlignment ConvertFromString(String valueStr)
        {
            int result;
            if (!Int32.TryParse(valueStr, out result))
            {
                throw new InvalidDataException(@"The string to be converted into a TextAlignment value cannot be parsed into a number.");
            }
            // The check uses the count of names: if the enum has five names, only 0 through 4
            // pass.
            if (result < 0 || result >= Enum.GetNames(typeof(TextAlignment)).Length)
            {
                throw new InvalidDataException(@"The string to be converted into a TextAlignment is not in the range of the TextAlignment enumeration.");
            }
            return (TextAlignment) result;
        }

        protected override String ConvertToString(TextAlignment value)
        {
            // The value is stored as its number, so the value with integer 2 is written as "2",
            // which is the form ConvertFromString parses.
            return ((int)value).ToString();
        }

        /// <summary>
        /// Looks up the current Setting's keyword in the static table, so Center gives "text-align:
        /// center;".
        /// </summary>
        public string CreateCssString()
        {
            return "text-align: " + s_textAlignmentCssStrings[(int) Setting] + ";";
        }
    }
}
