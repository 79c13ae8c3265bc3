/*
 * Settings handling for an open PDF: every text-layout, theme and advanced-settings change
 * inherited from DocumentSettings throws InvalidOperationException, and only the zoom mode is
 * passed on, to the reader view model. CreateSettingsDialog supplies PdfSettingsDialogBox and
 * hands it this object, so that dialog is where a PDF's settings are changed.
 */
using System;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// PDF pages have fixed layout: only the zoom mode and night mode apply, so the text settings
    /// must not be called.
    /// </summary>
    public class PdfSettings : DocumentSettings
    {
        /// <summary>
        /// Both arguments go straight to DocumentSettings; this class adds no fields of its own.
        /// </summary>
        public PdfSettings(ReaderViewModel readerViewModel, IDocumentPage documentPage) : base(readerViewModel, documentPage) { }

        /// <summary>
        /// This override and the seven after it throw rather than doing nothing, so a call that
        /// reaches one of them for a PDF fails at once instead of appearing to succeed.
        /// </summary>
        public override void ChangeJustifiedTextMode(TextAlignment textAlignment)
        {
            throw new InvalidOperationException("ChangeJustifiedTextMode() should not be called for a PDF document.");
        }

        public override void ChangeFont(string fontFamilyName)
        {
            throw new InvalidOperationException("ChangeFont() should not be called for a PDF document.");
        }

        public override void ChangeFontSize(int newFontSize)
        {
            throw new InvalidOperationException("ChangeFontSize() should not be called for a PDF document.");
        }

        public override void ChangeMarginSize(int newMarginSize)
        {
            throw new InvalidOperationException("ChangeMarginSize() should not be called for a PDF document.");
        }

        public override void ChangeLineSpacing(int newLineSpacing)
        {
            throw new InvalidOperationException("ChangeLineSpacing() should not be called for a PDF document.");
        }

        public override void ShouldShowPageNumbersInMargin(bool shouldShow)
        {
            throw new InvalidOperationException("ShouldShowPageNumbersInMargin() should not be called for a PDF document.");
        }

        public override void ChangeTheme(ColorTheme colorTheme)
        {
            throw new InvalidOperationException("ChangeTheme() should not be called for a PDF document.");
        }

        public override void ResetAdvancedSettings()
        {
            throw new InvalidOperationException("ResetAdvancedSettings() should not be called for a PDF document.");
        }

        public override void SwitchZoomMode(ZoomModes zoomMode)
        {
            // The zoom manager also remembers the mode for the next PDF.
            ReaderViewModel.SwitchZoomMode(zoomMode);
        }

        /// <summary>
        /// Receives a DocumentPage, not the IDocumentPage the constructor took, and passes it with
        /// this object to the PDF dialog.
        /// </summary>
        protected override SettingsDialogBox CreateSettingsDialog(DocumentPage documentPage)
        {
            return new PdfSettingsDialogBox(this, documentPage);
        }
    }
}
