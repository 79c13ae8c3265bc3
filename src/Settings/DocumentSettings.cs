/*
 * Abstract base for a reader's display settings: subclasses apply each individual change and build
 * the settings dialog, while this class holds the view model and the page. A fixed set of CSS rule
 * definitions is built once from UserSettings in the constructor. RegenerateCssFile writes the
 * rules that are needed to the user style file, then reloads the document. ChangeNightMode also
 * reloads the document. A reload recreates the document through the view model while the page's
 * window shows a wait cursor.
 */
using System.Windows.Input;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;
using System.IO;

namespace Fennovan.JalsaVel.Settings
{
    public abstract class DocumentSettings
    {
        private readonly ReaderViewModel m_readerViewModel;
        private readonly IDocumentPage m_documentPage;
        private readonly CssDefinition[] m_cssDefinitions;

        public abstract void ChangeJustifiedTextMode(TextAlignment textAlignment);
        public abstract void ChangeFont(string fontFamilyName);
        public abstract void ChangeFontSize(int newFontSize);
        public abstract void ChangeMarginSize(int newMarginSize);
        public abstract void ChangeLineSpacing(int newLineSpacing);
        public abstract void ShouldShowPageNumbersInMargin(bool shouldShow);
        public abstract void ChangeTheme(ColorTheme colorTheme);
        public abstract void ResetAdvancedSettings();
        public abstract void SwitchZoomMode(ZoomModes zoomMode);
        protected abstract SettingsDialogBox CreateSettingsDialog(DocumentPage documentPage);

        protected ReaderViewModel ReaderViewModel
        {
            get
            {
                return m_readerViewModel;
            }
        }

        protected IDocumentPage DocumentPage
        {
            get
            {
                return m_documentPage;
            }
        }

        /// <summary>
        /// Passes through the view model's zoom mode, which is nullable.
        /// </summary>
        public ZoomModes? CurrentZoomMode
        {
            get
            {
                return ReaderViewModel.CurrentZoomMode;
            }
        }

        public DocumentSettings(ReaderViewModel readerViewModel, IDocumentPage documentPage)
        {
            m_readerViewModel = readerViewModel;
            m_documentPage = documentPage;

            // Built once for each instance. RegenerateCssFile walks these in this order, so their
            // CSS appears in the file in the same order, after any font-family definition.
            m_cssDefinitions = new CssDefinition[]
            {
                new CssDefinition("body",
                    UserSettings.Instance.BackgroundColorSetting,
                    UserSettings.Instance.ForegroundColorSetting,
                    UserSettings.Instance.FontFamilySetting),
                new CssDefinition("p",
                    UserSettings.Instance.TextAlignmentSetting,
                    UserSettings.Instance.LineSpacingSetting,
                    UserSettings.Instance.FontFamilySetting),
                new CssDefinition("div",
                    UserSettings.Instance.BackgroundColorSetting,
                    UserSettings.Instance.ForegroundColorSetting,
                    UserSettings.Instance.FontFamilySetting),
                new CssDefinition(".chapterHeader",
                    UserSettings.Instance.BackgroundColorSetting),
                new CssDefinition(".chapterHeader .count",
                    UserSettings.Instance.BackgroundColorSetting),
                new CssDefinition(".chapterHeader .translation",
                    UserSettings.Instance.BackgroundColorSetting),
            };
        }

        public void ChangeNightMode(bool nightModeOn)
        {
            UserSettings.Instance.NightModeSetting.Setting = nightModeOn;
            // Only stores the flag and reloads; the style file is not rewritten here.
            ReloadDocument();
        }

        public void RegenerateCssFile()
        {
            try
            {
                // FileMode.Create replaces any existing file, so the file holds only what this
                // pass writes.
                using (FileStream fs = new FileStream(AppSettings.UserStylePath, FileMode.Create))
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    if (UserSettings.Instance.FontFamilySetting.IsCssStringNeeded)
                        sw.Write(UserSettings.Instance.FontFamilySetting.CreateFontFamilyDefinition());
                    foreach (CssDefinition cssDefinition in m_cssDefinitions)
                    {
                        if (cssDefinition.IsCssStringNeeded)
                            sw.Write(cssDefinition.CreateCssString());
                    }
                }
                // Runs after the using blocks have closed and flushed the file, so the reloaded
                // document reads the complete stylesheet.
                ReloadDocument();
            }
            catch
            {
                // If the style file cannot be written, the document is left as it is.
            }
        }

        protected void ReloadDocument()
        {
            // Saves the window's current cursor, shows the wait cursor while the document is
            // recreated, and then puts the saved cursor back.
            Cursor prevCursor = m_documentPage.ContainingWindow.Cursor;
            m_documentPage.ContainingWindow.Cursor = Cursors.Wait;
            m_readerViewModel.RecreateDocument();
            m_documentPage.ContainingWindow.Cursor = prevCursor;
        }

        public void OpenSettingsDialog(DocumentPage documentPage)
        {
            SettingsDialogBox settingsDialogBox = CreateSettingsDialog(documentPage);
            // ShowDialog shows the dialog modally over the page's window and blocks until it
            // closes.
            settingsDialogBox.Owner = documentPage.ContainingWindow;
            settingsDialogBox.ShowDialog();
        }
    }
}
