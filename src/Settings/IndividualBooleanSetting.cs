using System;
using System.Linq;
using System.Xml;
using System.Windows;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// A boolean setting stored under a caller-chosen element name, with a default used until the
    /// value is first changed.
    /// </summary>
    public class IndividualBooleanSetting : IndividualSetting<bool>
    {
        /// <summary>
        /// The default value when we have not yet modified this value.
        /// </summary>
        private readonly bool m_defaultSetting;

        /// <summary>
        /// The default value when we have not yet modified this value.
        /// </summary>
        protected override bool DefaultSetting
        {
            get { return m_defaultSetting; }
        }

        /// <summary>
        /// The name of this setting in the Settings.xml file.
        /// </summary>
        protected override string ElementName
        {
            get { return m_elementName; }
        }

        /// <summary>
        /// The name of this setting in the Settings.xml file.
        /// </summary>
        private readonly string m_elementName;

        /// <summary>
        /// Create a new IndividualBooleanSetting.
        /// </summary>
        /// <param name="elementName">The name of this setting in the Settings.xml file.</param>
        /// <param name="defaultSetting">The default value when we have not yet modified this value.</param>
        public IndividualBooleanSetting(string elementName, bool defaultSetting)
        {
            m_elementName = elementName;
            m_defaultSetting = defaultSetting;
        }

        /// <summary>
        /// Determine whether the given value is the default value for this setting.
        /// </summary>
        /// <param name="value">The value we are checking against.</param>
        /// <returns>TRUE if the given value is the default value; FALSE otherwise.</returns>
        protected override bool IsDefaultValue(bool value)
        {
            // Presumably used to decide whether a value differs from the default; equality with
            // the constructor-supplied default is the only test.
            return (value == DefaultSetting);
        }

        /// <summary>
        /// Convert from the string read from our Settings.xml file to a boolean.
        /// </summary>
        /// <param name="valueStr">The string that was read from the Settings.xml file.</param>
        /// <returns>The boolean version of the given string.</returns>
        protected override bool ConvertFromString(string valueStr)
        {
            // XmlConvert accepts only "true", "false", "1" and "0" after trimming; any other text
            // throws FormatException rather than returning false.
            return XmlConvert.ToBoolean(valueStr);
        }

        /// <summary>
        /// Convert from the given boolean to the string that will be written in our Settings.xml file.
        /// </summary>
        /// <param name="value">The boolean we are converting to a string.</param>
        /// <returns>The string generated from the boolean.</returns>
        protected override string ConvertToString(bool value)
        {
            // Writes the lowercase "true" or "false", which ConvertFromString reads back
            // unchanged.
            return XmlConvert.ToString(value);
        }
    }
}
