using System;
using System.Windows.Input;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    ///     Creates document type specific characteristics for ePub.
    /// </summary>
    public class EPubCharacteristics : DocumentTypeCharacteristics
    {
        #region Overrides of DocumentTypeCharacteristics

        /// <summary>
        ///     The document extension that this instance represents.
        /// </summary>
        protected override string Extension
        {
            get
            {
                // Must stay lower case because GetInstance lower-cases the file extension before
                // comparing.
                return ".epub";
            }
        }

        /// <summary>
        ///     This is the default mime type that is used when one could not be found in the Windows registry
        ///     for the document type that this instance represents.
        /// </summary>
        protected override string FallbackMimeType
        {
            get
            {
                // Used only when the registry has no "Content Type" for ".epub".
                return "application/epub+zip";
            }
        }

        /// <summary>
        ///     The user-readable name that is associated with the document that this instance represents.
        /// </summary>
        public override string TypeName
        {
            get
            {
                return App.GetString("EPubTypeName");
            }
        }

        public override AnalyticsFileFormat AnalyticsFileFormat
        {
            get
            {
                // Every ePub is reported as EPub2, whatever version the book itself declares.
                return AnalyticsFileFormat.EPub2;
            }
        }

        /// <summary>
        ///     Clears any data that may have been accumulated for a particular document.
        /// </summary>
        public override void Reset()
        {
            //There is nothing to do in the case of ePub.
        }

        /// <summary>
        ///     Updates scroll bar visibility based on if the document is zoomed or not.
        /// </summary>
        /// <param name="documentPage">
        ///     The document page that contains the scroll viewer.
        /// </param>
        public override void UpdateScrollBarVisibility(IDocumentPage documentPage)
        {
            //No scroll bars, the user will navigate and zoom using the touch screen.
            documentPage.ShowHorizontalScrollBar = false;
            // Hides both bars on every call, whether or not the document is zoomed.
            documentPage.ShowVerticalScrollBar = false;
        }

        /// <summary>
        ///     Sets up the user interface controls in the main window for ePub.
        /// </summary>
        /// <param name="documentPage">
        ///     The IDocumentPage instance reference.
        /// </param>
        public override void SetMainWindowControls(IDocumentPage documentPage)
        {
            //No scroll bars, the user will navigate and zoom using the touch screen.
            documentPage.ShowHorizontalScrollBar = false;
            // Same hiding as UpdateScrollBarVisibility, applied when the page is first set up.
            documentPage.ShowVerticalScrollBar = false;

            // Margin is applied before the image is created so RecreateImage later uses the
            // reduced drawing area.
            documentPage.ChangeImageContainerMargin(UserSettings.Instance.MarginSizeSetting.MarginSize);

            // Zoom buttons are hidden because IsZoomAllowed is not overridden and stays false for
            // ePub.
            documentPage.ShowZoomButtons(false);

            // Set the background color for the non-image area of the main window.
            documentPage.SetScrollViewerBackground(UserSettings.Instance.NightModeSetting.Setting ? System.Windows.Media.Brushes.Black :
                new System.Windows.Media.SolidColorBrush(UserSettings.Instance.BackgroundColorSetting.Color));
        }

        /// <summary>
        ///     Creates and displays the image for the loaded ePub document.
        /// </summary>
        /// <param name="viewModel">
        ///     The ViewModel used by the IDocumentPage for an open document.
        /// </param>
        /// <param name="documentPage">
        ///     The document page that contains the scroll viewer.
        /// </param>
        /// <param name="zoomManager">
        ///     This parameter is ignored because an ePub doesn't use the zoom manager.
        /// </param>
        public override void CreateImage(ReaderViewModel viewModel, IDocumentPage documentPage, ZoomManager zoomManager)
        {
            // The image is rebuilt at the current drawing area size, so reflowed text fits
            // whatever space the margin left.
            viewModel.RecreateImage(documentPage.ImageDrawingAreaSize);
            // Page numbers are applied right after recreation so the new image reflects the
            // current setting.
            viewModel.ShowPageNumbers(UserSettings.Instance.PageNumbersInMarginSetting.Setting);
        }

        /// <summary>
        ///     Causes the image for the loaded ePub document to be resized.
        /// </summary>
        /// <param name="viewModel">
        ///     The ViewModel used by the IDocumentPage for an open document.
        /// </param>
        /// <param name="documentPage">
        ///     The document page that contains the scroll viewer.
        /// </param>
        /// <param name="zoomManager">
        ///     This parameter is ignored because an ePub doesn't use the zoom manager.
        /// </param>
        public override void ResizeImage(ReaderViewModel viewModel, IDocumentPage documentPage, ZoomManager zoomManager)
        {
            // Resizing an ePub means reflowing it, so the whole image is rebuilt instead of
            // scaled.
            viewModel.RecreateImage(documentPage.ImageDrawingAreaSize);
        }

        /// <summary>
        ///     Initializes the common properties of the DocumentSettings class to the
        ///     values for the loaded document.
        /// </summary>
        /// <param name="readerViewModel">
        ///     The ViewModel used by the IDocumentPage for an open document.
        /// </param>
        /// <param name="documentPage">
        ///     The document page that contains the scroll viewer.
        /// </param>
        /// <returns>
        ///     An instance of DocumentSettings that has had the common propertes initialized.
        /// </returns>
        public override DocumentSettings CreateSettingsObject(ReaderViewModel readerViewModel, IDocumentPage documentPage)
        {
            return new EPubSettings(readerViewModel, documentPage);
        }

        /// <summary>
        /// 	Process a mouse wheel event to the main window.
        /// </summary>
        /// <param name="readerViewModel">
        ///     The ViewModel used by the IDocumentPage for an open document.
        /// </param>
        /// <param name="documentPage">
        /// 	The document page that contains the scroll viewer.
        /// </param>
        /// <param name="e">
        /// 	Event arguments.
        /// </param>
        public override void ProcessMouseWheel(ReaderViewModel readerViewModel, IDocumentPage documentPage, System.Windows.Input.MouseWheelEventArgs e)
        {
            // A negative delta is a downward wheel turn and moves forward one screen; zero delta
            // is treated as upward and goes back.
            if(e.Delta < 0)
            {
                readerViewModel.NextScreen.Execute(null);
            }
            else
            {
                readerViewModel.PreviousScreen.Execute(null);
            }

            // Marking the event handled stops any enclosing scroll viewer from also scrolling.
            e.Handled = true;
        }

        /// <summary>
        /// Creates a DocumentCover based on the current document point.
        /// </summary>
        /// <param name="document">
        /// A pointer to the native Document representing the current document.
        /// </param>
        /// <param name="uri">
        /// The URI of the document.
        /// </param>
        /// <returns>
        /// An instance of DocumentCover.
        /// </returns>
        public override DocumentCover CreateDocumentCover(IntPtr document, Uri uri)
        {
            return new EpubDocumentCover(document, uri);
        }

        /// <summary>
        /// Creates a DocumentCover based on the filename.
        /// </summary>
        /// <param name="filename">
        /// The path of the file.
        /// </param>
        /// <returns>
        /// An instance of DocumentCover.
        /// </returns>
        public override DocumentCover CreateDocumentCover(string filename)
        {
            return new EpubDocumentCover(filename);
        }

        /// <summary>
        /// Creates a settings-specific zoom manager based on the previous one.
        /// </summary>
        /// <param name="previousZoomManager">
        /// The zoom manager that was used by the previous document, may be null.
        /// </param>
        /// <param name="document">
        /// The document whose zoomed images are being managed.
        /// </param>
        /// <param name="documentPage">
        /// The document page that contains the scroll viewer.
        /// </param>
        /// <returns>
        /// An instance of a ZoomManager-derived class.
        /// </returns>
        public override ZoomManager CreateZoomManager(ZoomManager previousZoomManager, Document document,
            IDocumentPage documentPage)
        {
            // ePub zoom is font size based, so the previous manager (possibly null) is handed on
            // for it to build from.
            return new FontSizeZoomManager(previousZoomManager, document, documentPage);
        }

        /// <summary>
        /// Not implemented for ePub.
        /// </summary>
        /// <param name="documentPage">
        /// The document page that contains the scroll viewer.
        /// </param>
        public override void UpdatePagePosition(IDocumentPage documentPage)
        {
        }

        /// <summary>
        /// Moves to the next or previous screen for the cursor keys.
        /// </summary>
        /// <param name="key">
        /// The cursor key that was pressed.
        /// </param>
        /// <param name="viewModel">
        /// The ReaderViewModel instance.
        /// </param>
        /// <param name="documentPage">
        /// The IDocumentPage instance.
        /// </param>
        /// <returns>
        /// True if the cursor key was processed, false if not.
        /// </returns>
        public override bool ProcessCursorKey(Key key, ReaderViewModel viewModel, IDocumentPage documentPage)
        {
            switch (key)
            {
                // Space and Page Down go forward together with Right and Down.
                case Key.Space:
                case Key.Next:
                case Key.Right:
                case Key.Down:
                    viewModel.NextScreen.Execute(null);
                    return true;

                // Only keys listed here are consumed; any other key returns false so callers can
                // handle it.
                case Key.Prior:
                case Key.Left:
                case Key.Up:
                    viewModel.PreviousScreen.Execute(null);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Applies the font size setting as an offset to the document's default font size.
        /// </summary>
        /// <param name="doc">
        /// The Document instance to apply the font size to.
        /// </param>
        public override void ApplyFontSizeSetting(Document doc)
        {
            // The setting is an offset, not a size: a default of 12 with setting 4 gives 16.
            // Calling this twice on one document adds the offset twice.
            var fontSize = doc.GetDefaultFontSize() + UserSettings.Instance.FontSizeSetting.Setting;
            doc.SetDefaultFontSize(fontSize);
        }

        /// <summary>
        /// Not implemented for EPub.
        /// </summary>
        /// <param name="readerViewModel">
        /// The ReaderViewModel instance.
        /// </param>
        /// <param name="documentPage">
        /// The IDocumentPage instance.
        /// </param>
        /// <param name="isScrollDown">
        /// True if the scroll button pressed is the scroll down button, false otherwise.
        /// </param>
        public override void ProcessScrollButtonPress(ReaderViewModel readerViewModel, IDocumentPage documentPage, bool isScrollDown)
        {
        }

        #endregion
    }
}
