/*
 * Selects the reader's color theme from a fixed table built once per process, storing the theme's
 * localized display name as the setting value. The static constructor fills the table keyed by
 * that name. The Setting setter looks a name up there and keeps the matched ColorTheme alongside
 * it, while FindTheme does the same lookup without throwing. Inherited XML reading passes stored
 * names through the same setter, so an unknown name read from XML throws.
 */
using System.Collections.Generic;
using System.Linq;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Settings
{
    public class ThemeSetting : IndividualStringSetting
    {
        private const string c_defaultThemeNameResourceId = "DefaultThemeName";
        private static readonly string s_defaultThemeName;
        /// <summary>
        /// Keyed by the localized text from App.GetString, which also equals each ColorTheme.Name,
        /// so a saved value matches only when the string table returns the same text.
        /// </summary>
        private static readonly Dictionary<string, ColorTheme> s_themeDictionary;

        private ColorTheme m_currentColorTheme;

        /// <summary>
        /// Builds a new array on every call; changing the array does not change the table.
        /// </summary>
        public static ColorTheme[] ExistingThemes
        {
            get { return s_themeDictionary.Select((k) => k.Value).ToArray(); }
        }

        public static ColorTheme DefaultTheme
        {
            get { return s_themeDictionary[s_defaultThemeName]; }
        }

        protected override string DefaultSetting
        {
            get { return s_defaultThemeName; }
        }

        protected override string ElementName
        {
            get { return "theme"; }
        }

        public ColorTheme ColorTheme
        {
            get { return m_currentColorTheme; }
        }

        public override string Setting
        {
            get
            {
                return base.Setting;
            }

            // Rejects names not in the table with NotSupportedException, and a null name makes
            // TryGetValue throw ArgumentNullException. The stored string is the matched theme's
            // Name, which equals its key.
            set
            {
                ColorTheme colorTheme;
                if (!s_themeDictionary.TryGetValue(value, out colorTheme))
                {
                    throw new System.NotSupportedException("The given theme name is not supported by the current version of the program.");
                }

                m_currentColorTheme = colorTheme;
                base.Setting = colorTheme.Name;
            }
        }

        /// <summary>
        /// Adds seventeen themes, each keyed by its localized name. Dictionary.Add throws if two
        /// name resources resolve to the same text, and a ColorTheme constructor throws if one of
        /// its color resources is not a Color; either failure stops the type's static
        /// initialization.
        /// </summary>
        static ThemeSetting()
        {
            s_defaultThemeName = App.GetString(c_defaultThemeNameResourceId);

            s_themeDictionary = new Dictionary<string, ColorTheme>();

            // Keyed by the same text as s_defaultThemeName, which is what lets DefaultTheme and
            // the instance constructor index the table with it.
            s_themeDictionary.Add(App.GetString(c_defaultThemeNameResourceId), new ColorTheme(c_defaultThemeNameResourceId, "DefaultTextColor", "DefaultBackgroundColor"));

            s_themeDictionary.Add(App.GetString("BlackOnWhiteThemeName"), new ColorTheme("BlackOnWhiteThemeName", "BlackOnWhiteTextColor", "BlackOnWhiteTextBackgroundColor"));
            s_themeDictionary.Add(App.GetString("Cool01ThemeName"), new ColorTheme("Cool01ThemeName", "Cool01TextColor", "Cool01TextBackgroundColor"));
            s_themeDictionary.Add(App.GetString("Cool02ThemeName"), new ColorTheme("Cool02ThemeName", "Cool02TextColor", "Cool02TextBackgroundColor"));
            s_themeDictionary.Add(App.GetString("Cool03ThemeName"), new ColorTheme("Cool03ThemeName", "Cool03TextColor", "Cool03TextBackgroundColor"));
            s_themeDictionary.Add(App.GetString("Warm01ThemeName"), new ColorTheme("Warm01ThemeName", "Warm01TextColor", "Warm01TextBackgroundColor"));
            s_themeDictionary.Add(App.GetString("Warm02ThemeName"), new ColorTheme("Warm02ThemeName", "Warm02TextColor", "Warm02TextBackgroundColor"));
            s_themeDictionary.Add(App.GetString("Warm03ThemeName"), new ColorTheme("Warm03ThemeName", "Warm03TextColor", "Warm03TextBackgroundColor"));
            s_themeDictionary.Add(App.GetString("Warm04ThemeName"), new ColorTheme("Warm04ThemeName", "Warm04TextColor", "Warm04TextBackgroundColor"));
            s_themeDictionary.Add(App.GetString("Dark00ThemeName"), new ColorTheme("Dark00ThemeName", "Dark00TextColor", "Dark00TextBackgroundColor"));
            s_themeDictionary.Add(App.GetString("Dark01ThemeName"), new ColorTheme("Dark01ThemeName", "Dark01TextColor", "Dark01TextBackgroundColor"));
            s_themeDictionary.Add(App.GetString("Dark02ThemeName"), new ColorTheme("Dark02ThemeName", "Dark02TextColor", "Dark02TextBackgroundColor"));
            s_themeDictionary.Add(App.GetString("Dark03ThemeName"), new ColorTheme("Dark03ThemeName", "Dark03TextColor", "Dark03TextBackgroundColor"));
            s_themeDictionary.Add(App.GetString("Dark04ThemeName"), new ColorTheme("Dark04ThemeName", "Dark04TextColor", "Dark04TextBackgroundColor"));
            s_themeDictionary.Add(App.GetString("Dark05ThemeName"), new ColorTheme("Dark05ThemeName", "Dark05TextColor", "Dark05TextBackgroundColor"));
            s_themeDictionary.Add(App.GetString("Dark06ThemeName"), new ColorTheme("Dark06ThemeName", "Dark06TextColor", "Dark06TextBackgroundColor"));
            s_themeDictionary.Add(App.GetString("Dark07ThemeName"), new ColorTheme("Dark07ThemeName", "Dark07TextColor", "Dark07TextBackgroundColor"));
        }

        /// <summary>
        /// The base constructor has already stored the default name without calling the overriding
        /// setter, so the matching ColorTheme is assigned here.
        /// </summary>
        public ThemeSetting()
            : base()
        {
            m_currentColorTheme = s_themeDictionary[DefaultSetting];
        }

        /// <summary>
        /// The non-throwing counterpart of the Setting setter: returns null for an unknown name,
        /// though a null name still throws from TryGetValue.
        /// </summary>
        public static ColorTheme FindTheme(string themeName)
        {
            ColorTheme theme;
            
            if (!s_themeDictionary.TryGetValue(themeName, out theme))
            {
                return null;
            }

            return theme;
        }
    }
}
