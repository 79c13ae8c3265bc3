/*
 * Groups one or three CSS settings under a selector name and renders them as a single rule block,
 * writing only the settings that report they are needed and returning an empty string when none
 * are.
 */
using System.Linq;
using System.Text;

namespace Fennovan.JalsaVel.Settings
{
    public class CssDefinition : ICssSetting
    {
        readonly ICssSetting[] m_cssSettings;
        readonly string m_definitionName;

        public CssDefinition(string definitionName, ICssSetting setting)
        {
            m_definitionName = definitionName;
            m_cssSettings = new ICssSetting[1];
            m_cssSettings[0] = setting;
        }

        public CssDefinition(string definitionName, ICssSetting firstSetting, 
            ICssSetting secondSetting, ICssSetting thirdSetting)
        {
            m_definitionName = definitionName;
            m_cssSettings = new ICssSetting[3];

            m_cssSettings[0] = firstSetting;
            m_cssSettings[1] = secondSetting;
            m_cssSettings[2] = thirdSetting;
        }

        /// <summary>
        /// Every slot is read here, so a null setting passed to a constructor throws when this is
        /// evaluated.
        /// </summary>
        public bool IsCssStringNeeded => m_cssSettings.Any(c => c.IsCssStringNeeded);

        public string CreateCssString()
        {
            if (!IsCssStringNeeded)
            {
                // If none of the css strings are correct, don't
                //  bother returning anything
                return (string.Empty);
            }

            var ret = new StringBuilder(1024);
            ret.Append(m_definitionName);
            // For example, name "body" with one needed foreground ColorSetting gives "body {", an
            // indented line "color: #" followed by its hex value and ";", a closing "}" and a
            // blank line.
            ret.Append(" {\n");

            // Form the string
            foreach (ICssSetting setting in m_cssSettings)
            {
                if (setting.IsCssStringNeeded)
                {
                    ret.Append("    ");
                    ret.Append(setting.CreateCssString());
                    ret.Append("\n");
                }
            }

            ret.Append("}\n\n");
            return (ret.ToString());
        }
    }
}
