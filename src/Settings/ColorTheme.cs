/*
 * Holds one named pair of text and background colors, resolved once from application resources in
 * the constructor and read-only afterwards. The name comes from the string table and each color
 * from a WPF resource that must be a Color; the brush and string properties are recomputed from
 * the stored colors on every read.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Settings
{
    public class ColorTheme
    {
        private const int c_colorStringPrefixLength = 3;

        private readonly string m_name;
        private readonly Color m_foregroundColor;
        private readonly Color m_backgroundColor;

        public string Name
        {
            get { return m_name; }
        }

        public Color ForegroundColor
        {
            get { return m_foregroundColor; }
        }

        /// <summary>
        /// Each read builds a new brush, so two reads never return the same object.
        /// </summary>
        public SolidColorBrush ForegroundColorBrush
        {
            get { return new SolidColorBrush(ForegroundColor); }
        }

        public string ForegroundColorString
        {
            get { return ConvertColorToString(ForegroundColor); }
        }

        public Color BackgroundColor
        {
            get { return m_backgroundColor; }
        }

        public SolidColorBrush BackgroundColorBrush
        {
            get { return new SolidColorBrush(BackgroundColor); }
        }

        public string BackgroundColorString
        {
            get { return ConvertColorToString(BackgroundColor); }
        }

        public ColorTheme(string nameResourceId, string foregroundColorResourceId, string backgroundColorResourceId)
        {
            m_name = App.GetString(nameResourceId);
            m_foregroundColor = GetColorResource(foregroundColorResourceId);
            m_backgroundColor = GetColorResource(backgroundColorResourceId);
        }

        /// <summary>
        /// Looks the ID up through Application.Current, so an Application must be running; a
        /// resource that exists but is not a Color, such as a brush, is rejected with
        /// ArgumentException.
        /// </summary>
        private Color GetColorResource(string resourceId)
        {
            object resourceColor = Application.Current.FindResource(resourceId);
            if (resourceColor == null || (!(resourceColor is Color)))
            {
                throw new ArgumentException("The resource ID given does not point to a valid color.");
            }
            return (Color)resourceColor;
        }

        /// <summary>
        /// Color.ToString gives #AARRGGBB for these colors, so removing three characters leaves six
        /// hex digits: opaque red #FFFF0000 becomes FF0000.
        /// </summary>
        private string ConvertColorToString(Color color)
        {
            // To save memory and space, we remove the prefix \"#FF\", which digits represent the 
            // Alpha channel of the color. The Alpha channel is always maxed out (#FF) in the app, 
            // so we can readily do this.

            return color.ToString().Remove(0, c_colorStringPrefixLength);
        }
    }
}
