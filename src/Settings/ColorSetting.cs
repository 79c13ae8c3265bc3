using System;
using System.Windows.Media;
using System.Globalization;
using System.IO;
using DrawingColor = System.Drawing.Color;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// A foreground or background colour stored as a six-digit hex string without '#', also written
    /// out as a CSS declaration.
    /// </summary>
    public class ColorSetting : IndividualStringSetting, ICssSetting
    {
        // The lowest value a color should be
        private const int c_minimumColorValue = 0;

        // The highest value a color should be
        private const int c_maximumColorValue = 0xffffff;

        // True if this is for a background color, false if it's for a foreground color
        private bool m_isBackgroundColor;

        protected override string DefaultSetting
        {
            get
            {
                return (m_isBackgroundColor ? ThemeSetting.DefaultTheme.BackgroundColorString : ThemeSetting.DefaultTheme.ForegroundColorString);
            }
        }

        protected override string ElementName
        {
            get
            {
                return (m_isBackgroundColor ? "backgroundColor" : "foregroundColor");
            }
        }

        /// <summary>
        /// Validates before storing, so a string that is not a colour throws InvalidDataException
        /// and the old value stays.
        /// </summary>
        public override string Setting
        {
            get
            {
                return (base.Setting);
            }
            set
            {
                // Will throw an exception if the color string didn't work
                ConvertStringToColorInt(value);
                
                base.Setting = value;
            }
        }

        public Color Color
        {
            get
            {
                // Values are capped at 0xFFFFFF, so the alpha byte is always 0 and only R, G and B
                // are used. Example: "FF8000" gives R=255, G=128, B=0.
                DrawingColor rgbColor = DrawingColor.FromArgb(ConvertStringToColorInt(Setting));
                return Color.FromRgb(rgbColor.R, rgbColor.G, rgbColor.B);
            }
        }

        public ColorSetting(bool isBackgroundColor)
        {
            m_isBackgroundColor = isBackgroundColor;
            // The default also goes through the validating setter.
            Setting = DefaultSetting;
        }

        /// <summary>
        /// Convert the given hex string to an integer.
        /// </summary>
        /// <param name="colorStr">The hex string to convert.</param>
        /// <returns>The integer value of the hex string.</returns>
        private static int ConvertStringToColorInt(string colorStr)
        {
            // Hex parsing accepts no "#" or "0x" prefix, so "#FF0000" is rejected.
            if (!int.TryParse(colorStr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int colorValue))
            {
                // Didn't parse validly
                throw new InvalidDataException("This string is not a valid Int32 for a RGB color.");
            }

            // Eight-digit input such as "FFFFFFFF" parses as -1 and is rejected here, as is
            // anything above 0xFFFFFF.
            if ((colorValue < c_minimumColorValue) || (colorValue > c_maximumColorValue))
            {
                // Out of bounds
                throw new InvalidDataException("This Int32 is not a valid RBG color.");
            }

            return (colorValue);
        }

        /// <summary>
        /// Test whether or not this is a hex string that can be 
        /// converted into a color
        /// </summary>
        /// <param name="colorStr">The string to test.</param>
        /// <returns></returns>
        public static bool IsValidColor(string colorStr)
        {
            try
            {
                ConvertStringToColorInt(colorStr);
                return (true);
            }
            catch (InvalidDataException)
            {
                return (false);
            }
        }

        /// <summary>
        /// Setting is used unchanged after '#'. Example: "FFFFFF" as a background gives
        /// "background-color: #FFFFFF;".
        /// </summary>
        public string CreateCssString()
        {
            return ((m_isBackgroundColor ? "background-color: #" : "color: #") +
                Setting + ";");
        }
    }
}
