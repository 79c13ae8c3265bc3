using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// Handles getting and setting the font family setting.
    /// </summary>
    public class FontFamilySetting : IndividualStringSetting, ICssSetting
    {
        #region Fields

        /// <summary>
        /// This value names DefaultFont and is the key that makes IsCssStringNeeded-based CSS use
        /// the book's own fonts.
        /// </summary>
        private const string c_defaultFontFamily = "Default";
        private const string c_cssFontName = "fennovan_reader_font";
        private static readonly Dictionary<string, IFont> s_fontDictionary;

        #endregion

        #region Properties

        /// <summary>
        ///    Gets the default setting for the font family.
        /// </summary>
        public static string DefaultFontFamily
        {
            get { return c_defaultFontFamily; }
        }

        /// <summary>
        ///    Gets the default setting for the font family.
        /// </summary>
        protected override string DefaultSetting
        {
            get { return c_defaultFontFamily; }
        }

        /// <summary>
        ///    Gets the name of the XML element containing the font family setting.
        /// </summary>
        protected override string ElementName
        {
            get { return @"fontFamily"; }
        }

        /// <summary>
        /// Gets the font family name that is used in the CSS.
        /// </summary>
        private string CssFontName
        {
            get
            {
                return c_cssFontName;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Creates an array of fonts based on the dictionary.
        /// </summary>
        /// <returns>
        /// An array of the supported fonts.
        /// </returns>
        public static IFont[] Fonts
        {
            // Built fresh on each read; order follows the dictionary and is not guaranteed stable.
            get
            {
                var fonts = new List<IFont>();

                foreach (KeyValuePair<string, IFont> pair in s_fontDictionary)
                {
                    fonts.Add(pair.Value);
                }

                return fonts.ToArray();
            }
        }

        /// <summary>
        /// Initializes the dictionary of supported fonts.
        /// </summary>
        static FontFamilySetting()
        {
            s_fontDictionary = new Dictionary<string, IFont>();

            // Create the default font.
            var defaultFont = new DefaultFont();
            // The default font is added first, so a font file whose name matches it throws on Add
            // and is skipped by the catch.
            s_fontDictionary.Add(defaultFont.Name, defaultFont);

            // Go through the fonts folder and find out the various TTF font styles we can support.
            // Yep, not really the cleanest way, but System.Drawing is too slow and .NET WPF
            // doesn't have a relatively-easy object model to enumerate a family and all of its styles.
            foreach (var filename in Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), @"*.?tf"))
            {
                try
                {
                    var trueTypeFont = new TrueTypeFont(filename);

                    // Only normal style and weight files are kept, so each family appears once;
                    // fonts with no resource URI are left out because CSS could not reference
                    // them.
                    if (trueTypeFont.Style == TrueTypeFont.NormalValue &&
                        trueTypeFont.Weight == TrueTypeFont.NormalValue &&
                        !string.IsNullOrEmpty(AppSettings.ConvertFileToResUri(trueTypeFont.Uri.LocalPath)))
                    {
                        // Add throws on a duplicate name, so only the first qualifying file per
                        // name is kept.
                        s_fontDictionary.Add(trueTypeFont.Name, trueTypeFont);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Called to ensure the static constructor has run. 
        /// </summary>
        public static void InitializeFonts()
        {
        }

        /// <summary>
        /// Creates the @font-face definition for a font that WebKit supports.
        /// </summary>
        /// <returns>
        /// The @font-face CSS style definition for the font. If the current font isn't
        /// supported by WebKit, then this returns string.Empty.
        /// </returns>
        public string CreateFontFamilyDefinition()
        {
            if (!IsCssStringNeeded)
            {
                return string.Empty;
            }

            IFont font;
            // A saved font that is no longer installed gives no CSS and the book's own fonts are
            // used.
            if (!s_fontDictionary.TryGetValue(Setting, out font))
            {
                //In the case that the font family setting doesn't match any known setting, string.Empty is returned.
                return string.Empty;
            }

            var trueTypeFont = font as TrueTypeFont;
            // Only DefaultFont is not a TrueTypeFont, and IsCssStringNeeded is expected to be
            // false for it.
            if (trueTypeFont == null)
            {
                throw new InvalidDataException("We should only get a TrueTypeFont when trying to create a Font Family Definition in CSS.");
            }

            var sb = new StringBuilder(2048);
            sb.Append("@font-face {\n    font-family: ");
            sb.Append(CssFontName);
            sb.Append(";\n    font-style: ");
            // CSS wants lower case values, for example "Normal" becomes "normal".
            sb.Append(trueTypeFont.Style.ToLowerInvariant());
            sb.Append(";\n    font-weight: ");
            sb.Append(trueTypeFont.Weight.ToLowerInvariant());
            sb.Append(";\n    src: url(\"");
            sb.Append(AppSettings.ConvertFileToResUri(trueTypeFont.Uri.LocalPath));
            sb.Append("\");\n}\n\n");
            return sb.ToString();
        }

        /// <summary>
        /// Creates the CSS string to use the loaded font family as returned by CreateFontFamilyDefinition().
        /// </summary>
        /// <returns>
        /// The CSS string to test for a custom CSS class.
        /// </returns>
        public string CreateCssString()
        {
            // Refers to the family declared by CreateFontFamilyDefinition, so it only takes effect
            // when that definition is in the same stylesheet.
            return "font-family: " + CssFontName + ";";
        }
        #endregion
    }
}
