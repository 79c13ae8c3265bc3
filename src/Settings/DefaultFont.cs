/*
 * Fallback font setting: the default family name from FontFamilySetting, a display size of 12, and
 * one Segoe UI FontFamily shared by all instances through a static field.
 */
namespace Fennovan.JalsaVel.Settings
{
    using System.Windows;
    using System.Windows.Media;

    public class DefaultFont : IFont
    {
        private static FontFamily s_defaultFontFamily;
        static DefaultFont()
        {
            s_defaultFontFamily = new FontFamily("Segoe UI");
        }

        public string Name
        {
            get { return FontFamilySetting.DefaultFontFamily; }
        }
        public double DisplaySize
        {
            get { return 12; }
        }

        public FontFamily FontFamily
        {
            get { return s_defaultFontFamily; }
        }
    }
}
