/*
 * Provides a base for a single persisted setting stored in one XML element, with subclasses
 * supplying the element name, the default value and the string conversion. The Setting setter
 * keeps a flag telling whether the value equals the default. An empty element is written for a
 * default value and is read back as the default.
 */
using System.Xml.Linq;

namespace Fennovan.JalsaVel.Settings
{
    public abstract class IndividualSetting<T>
    {
        private T m_setting;

        protected bool IsDefaultSetting { get; private set; }

        public virtual T Setting
        {
            get { return m_setting; }
            set
            {
                m_setting = value;
                IsDefaultSetting = IsDefaultValue(value);
            }
        }

        protected abstract T DefaultSetting { get; }

        public virtual bool IsCssStringNeeded
        {
            get { return !IsDefaultSetting; }
        }

        protected abstract string ElementName { get; }

        protected abstract bool IsDefaultValue(T value);

        protected abstract T ConvertFromString(string valueStr);

        protected abstract string ConvertToString(T value);

        /// <summary>
        /// DefaultSetting is abstract and is called here, before any subclass constructor body
        /// runs, so an override must not depend on instance fields the subclass sets.
        /// </summary>
        public IndividualSetting()
        {
            m_setting = DefaultSetting;
            IsDefaultSetting = true;
        }

        /// <summary>
        /// A missing or empty element falls back to the default; both branches go through the
        /// virtual Setting setter, so a subclass override also checks values read from XML.
        /// </summary>
        public void ReadFromXElement(XElement root)
        {
            var item = root.Element(ElementName);
            if ((item != null) && (!string.IsNullOrEmpty(item.Value)))
            {
                this.Setting = ConvertFromString(item.Value);
            }
            else
            {
                this.Setting = DefaultSetting;
            }
        }

        public XElement CreateXElement()
        {
            return new XElement(ElementName, IsDefaultSetting ? string.Empty : ConvertToString(m_setting));
        }

        /// <summary>
        /// Sets the field and flag directly instead of through Setting, so an overriding Setting
        /// setter does not run.
        /// </summary>
        public void ResetToDefault()
        {
            m_setting = DefaultSetting;
            IsDefaultSetting = true;
        }
    }

    public abstract class IndividualStringSetting : IndividualSetting<string>
    {
        /// <summary>
        /// Uses ordinal, case-sensitive string equality, so values differing only in letter case
        /// count as different.
        /// </summary>
        protected override bool IsDefaultValue(string value)
        {
            return value == DefaultSetting;
        }

        protected override string ConvertFromString(string valueStr)
        {
            return valueStr;
        }

        protected override string ConvertToString(string value)
        {
            return value;
        }
    }
}
