using System;
using System.IO;
using System.Xml.Linq;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// The user's reading settings, kept in Settings.xml in the settings folder. The file is read
    /// when Instance is first used and written by Save.
    /// </summary>
    public class UserSettings
    {
        private const string c_filename = "Settings.xml";
        private const string c_rootName = "settings";

        private static UserSettings s_instance;

        private readonly ThemeSetting m_themeSetting = new ThemeSetting();
        private readonly FontFamilySetting m_fontFamilySetting = new FontFamilySetting();
        private readonly FontSizeSetting m_fontSizeSetting = new FontSizeSetting();
        private readonly MarginSizeSetting m_marginSizeSetting = new MarginSizeSetting();
        private readonly LineSpacingSetting m_lineSpacingSetting = new LineSpacingSetting();
        private readonly TextAlignmentSetting m_textAlignmentSetting = new TextAlignmentSetting();
        private readonly IndividualBooleanSetting m_nightModeSetting = new IndividualBooleanSetting("nightMode", false);
        private readonly IndividualBooleanSetting m_pageNumbersInMarginSetting = new IndividualBooleanSetting("pageNumbersInMargin", false);
        private readonly ColorSetting m_backgroundColorSetting = new ColorSetting(true);
        private readonly ColorSetting m_foregroundColorSetting = new ColorSetting(false);

        /// <summary>
        /// Created on first use rather than at type initialisation, because the theme names come
        /// from the app's string resources.
        /// </summary>
        public static UserSettings Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new UserSettings();
                }
                return s_instance;
            }
        }

        public ThemeSetting ThemeSetting { get { return m_themeSetting; } }
        public FontFamilySetting FontFamilySetting { get { return m_fontFamilySetting; } }
        public FontSizeSetting FontSizeSetting { get { return m_fontSizeSetting; } }
        public MarginSizeSetting MarginSizeSetting { get { return m_marginSizeSetting; } }
        public LineSpacingSetting LineSpacingSetting { get { return m_lineSpacingSetting; } }
        public TextAlignmentSetting TextAlignmentSetting { get { return m_textAlignmentSetting; } }
        public IndividualBooleanSetting NightModeSetting { get { return m_nightModeSetting; } }
        public IndividualBooleanSetting PageNumbersInMarginSetting { get { return m_pageNumbersInMarginSetting; } }
        public ColorSetting BackgroundColorSetting { get { return m_backgroundColorSetting; } }
        public ColorSetting ForegroundColorSetting { get { return m_foregroundColorSetting; } }

        private static string FilePath
        {
            get { return Path.Combine(AppSettings.SettingsPath, c_filename); }
        }

        private UserSettings()
        {
            Load();
        }

        /// <summary>
        /// Writes every setting; a setting at its default is written as an empty element. Failures
        /// are swallowed, so a file that cannot be written keeps its old values.
        /// </summary>
        public void Save()
        {
            XElement root = new XElement(c_rootName,
                                         m_themeSetting.CreateXElement(),
                                         m_fontFamilySetting.CreateXElement(),
                                         m_fontSizeSetting.CreateXElement(),
                                         m_marginSizeSetting.CreateXElement(),
                                         m_lineSpacingSetting.CreateXElement(),
                                         m_textAlignmentSetting.CreateXElement(),
                                         m_nightModeSetting.CreateXElement(),
                                         m_pageNumbersInMarginSetting.CreateXElement(),
                                         m_backgroundColorSetting.CreateXElement(),
                                         m_foregroundColorSetting.CreateXElement());

            try
            {
                root.Save(FilePath);
            }
            catch (Exception)
            {
                // We couldn't save the settings file, so the changes last only for this session.
            }
        }

        /// <summary>
        /// A missing or unreadable file leaves every default, and a bad value keeps the default
        /// of that setting only.
        /// </summary>
        private void Load()
        {
            if (!File.Exists(FilePath))
            {
                return;
            }

            XElement root;
            try
            {
                root = XElement.Load(FilePath);
            }
            catch (Exception)
            {
                return;
            }

            ReadSetting(() => m_themeSetting.ReadFromXElement(root));
            ReadSetting(() => m_fontFamilySetting.ReadFromXElement(root));
            ReadSetting(() => m_fontSizeSetting.ReadFromXElement(root));
            ReadSetting(() => m_marginSizeSetting.ReadFromXElement(root));
            ReadSetting(() => m_lineSpacingSetting.ReadFromXElement(root));
            ReadSetting(() => m_textAlignmentSetting.ReadFromXElement(root));
            ReadSetting(() => m_nightModeSetting.ReadFromXElement(root));
            ReadSetting(() => m_pageNumbersInMarginSetting.ReadFromXElement(root));
            ReadSetting(() => m_backgroundColorSetting.ReadFromXElement(root));
            ReadSetting(() => m_foregroundColorSetting.ReadFromXElement(root));
        }

        private static void ReadSetting(Action readSetting)
        {
            try
            {
                readSetting();
            }
            catch (Exception)
            {
                // The stored value could not be converted, so the setting keeps its default.
            }
        }
    }
}
