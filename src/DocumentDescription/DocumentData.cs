using System;
using System.Xml.Linq;
using System.IO;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Base class for storage information found in the DigitalPublishingMetadata.xml file.
    /// </summary>
    public abstract class DocumentData
    {
        /// <summary>
        /// Gets the element for this object.
        /// </summary>
        /// <param name="digitalPublishingNamespace">The digital publishing namespace for creating elements.</param>
        /// <returns></returns>
        public abstract XElement GetXElement(XNamespace digitalPublishingNamespace);

        /// <summary>
        /// Gets the element value.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="xNamespace">The x namespace.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <returns></returns>
        /// <exception cref="System.IO.InvalidDataException">Element must be present.</exception>
        protected string GetElementValue(XElement container, XNamespace xNamespace, string elementName)
        {
            // A required element. Its absence is a data error rather than a default value.
            XElement element = container.Element(xNamespace + elementName);
            if (element == null)
            {
                throw new InvalidDataException(string.Format("Element \"{0}\" must be present.", elementName));
            }
            return element.Value;
        }

        /// <summary>
        /// Gets the optional element value.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="xNamespace">The x namespace.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <returns></returns>
        protected string GetOptionalElementValue(XElement container, XNamespace xNamespace, string elementName)
        {
            XElement element = container.Element(xNamespace + elementName);
            if (element == null)
            {
                // A missing element is reported as an empty string, so callers cannot tell it
                // apart from an element that is present but empty.
                return string.Empty;
            }
            return element.Value;
        }

        /// <summary>
        /// Gets the optional int element value.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="xNamespace">The x namespace.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="defaultValue">The value to use when the element does not exist or is empty.</param>
        /// <returns></returns>
        protected int GetOptionalIntElementValue(XElement container, XNamespace xNamespace, string elementName, int defaultValue)
        {
            string elementValue = GetOptionalElementValue(container, xNamespace, elementName);
            // Missing or empty gives the default. Text that is present but not numeric throws,
            // rather than falling back to the default.
            if (string.IsNullOrEmpty(elementValue))
            {
                return defaultValue;
            }
            int result;
            if (!int.TryParse(elementValue, out result))
            {
                throw new InvalidDataException("Value of " + elementName + " cannot be parsed as a number.");
            }
            return result;
        }

        /// <summary>
        /// Gets the optional nullable long element value.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="xNamespace">The x namespace.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <returns></returns>
        protected long? GetOptionalNullableLongElementValue(XElement container, XNamespace xNamespace, string elementName)
        {
            string elementValue = GetOptionalElementValue(container, xNamespace, elementName);
            // Missing or empty gives null. Text that is present but not numeric throws.
            if (string.IsNullOrEmpty(elementValue))
            {
                return null;
            }
            long result;
            if (!long.TryParse(elementValue, out result))
            {
                throw new InvalidDataException("Value of " + elementName + " cannot be parsed as a number.");
            }
            return result;
        }

        /// <summary>
        /// Gets the optional Boolean element value.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="xNamespace">The x namespace.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="defaultValue">The value to use when the element does not exist or is empty.</param>
        /// <returns></returns>
        protected Boolean GetOptionalBooleanElementValue(XElement container, XNamespace xNamespace, string elementName, Boolean defaultValue)
        {
            string elementValue = GetOptionalElementValue(container, xNamespace, elementName);
            if (string.IsNullOrEmpty(elementValue))
                return defaultValue;
            // Only the exact text "1" means true. Any other non-empty text, such as "true", reads
            // as false.
            return (elementValue == "1");
        }

        /// <summary>
        /// Converts a Boolean value for storage.
        /// </summary>
        /// <param name="value">The Boolean value.</param>
        protected string ConvertBooleanValueForStorage(Boolean value)
        {
            // Written as "0" or "1", which matches what GetOptionalBooleanElementValue reads back.
            return (value == false ? "0" : "1");
        }

        /// <summary>
        /// Gets the optional nullable datetime element value.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="xNamespace">The x namespace.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <returns></returns>
        protected DateTime? GetOptionalDateTimeElementValue(XElement container, XNamespace xNamespace, string elementName)
        {
            string elementValue = GetOptionalElementValue(container, xNamespace, elementName);
            if (string.IsNullOrEmpty(elementValue))
                return null;
            DateTime result;
            // Parsed with the current culture's rules. Unparsable text throws rather than
            // returning null.
            if (!DateTime.TryParse(elementValue, out result))
            {
                throw new InvalidDataException("Value of " + elementName + " cannot be parsed as a DateTime struct.");
            }
            return result;
        }
    }
}
