/*
 * Supplies the PDF-specific answers to the shared document-type hooks: how the format is
 * identified (extension, fallback MIME type, localized type name, analytics format), how the page
 * is set up and rendered, which cover and settings objects are built, and how input is handled.
 * All image work goes to the ZoomManager passed in, which CreateZoomManager builds as a
 * FullPageZoomManager. Wheel, arrow-key and scroll-button input goes to a PageScrollManager kept
 * in a field. Reset must run before any of that input arrives, because the field is only assigned
 * there. Page turns go through the view model's NextScreen and PreviousScreen commands.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
    public class PdfCharacteristics : DocumentTypeCharacteristics
    {
        /// <summary>
        /// Each Reset replaces this with a new instance, so the scroll handling for a new document
        /// starts from a fresh manager.
        /// </summary>
        private PageScrollManager m_pageScrollManager;

        protected override string Extension
        {
            get { return ".pdf"; }
        }
        protected override string FallbackMimeType
        {
            get { return "application/pdf"; }
        }
        public override string TypeName
        {
            get { return App.GetString("PdfTypeName"); }
        }
        public override AnalyticsFileFormat AnalyticsFileFormat
        {
            get { return AnalyticsFileFormat.Pdf; }
        }
        /// <summary>
        /// Matches SetMainWindowControls, which also turns the zoom buttons on.
        /// </summary>
        public override bool IsZoomAllowed
        {
            get { return true; }
        }

        public override void Reset()
        {
            m_pageScrollManager = new PageScrollManager();
        }

        public override void SetMainWindowControls(IDocumentPage mainWindow)
        {
            mainWindow.ChangeImageContainerMargin(null);
            mainWindow.ShowZoomButtons(true);
            // The background is chosen from the night mode setting at the time of this call, black
            // when it is on and white otherwise. It only changes when this method runs again.
            mainWindow.SetScrollViewerBackground(UserSettings.Instance.NightModeSetting.Setting
                                                     ? Brushes.Black
                                                     : Brushes.White);
        }

        /// <summary>
        /// Creating, resizing and re-rendering the image all pass straight to the zoom manager; the
        /// view model and page arguments are not consulted for PDFs.
        /// </summary>
        public override void CreateImage(ReaderViewModel viewModel, IDocumentPage mainWindow,
                                         ZoomManager zoomManager)
        {
            zoomManager.InitializeImage();
        }
        public override void ResizeImage(ReaderViewModel viewModel, IDocumentPage mainWindow,
                              ZoomManager zoomManager)
        {
            zoomManager.ResizeImage();
        }
        public override DocumentSettings CreateSettingsObject(ReaderViewModel readerViewModel, IDocumentPage documentPage)
        {
            return new PdfSettings(readerViewModel, documentPage);
        }
        public override void UpdatePageRender(ReaderViewModel viewModel, ZoomManager zoomManager)
        {
            zoomManager.UpdatePageRender();
        }

        public override void ProcessMouseWheel(ReaderViewModel readerViewModel, IDocumentPage documentPage, MouseWheelEventArgs e)
        {
            m_pageScrollManager.ProcessMouseWheelScrolling(readerViewModel, documentPage, e);
        }
        public override DocumentCover CreateDocumentCover(IntPtr document, Uri uri)
        {
            return new PdfDocumentCover(document, uri);
        }

        public override DocumentCover CreateDocumentCover(string filename)
        {
            return new PdfDocumentCover(filename);
        }

        public override ZoomManager CreateZoomManager(ZoomManager previousZoomManager, Document document, IDocumentPage documentPage)
        {
            return new FullPageZoomManager(previousZoomManager, document, documentPage);
        }
        /// <summary>
        /// Every position update jumps back to the top of the scroll viewer, so a newly shown page
        /// starts at its top edge.
        /// </summary>
        public override void UpdatePagePosition(IDocumentPage documentPage)
        {
            documentPage.ScrollViewerControl.ScrollToTop();
        }
        /// <summary>
        /// Returns true for keys handled here and false for any other key, so the caller can handle
        /// it. Left and Right scroll sideways (the flag is true for Left). Up and Down scroll by a
        /// keyboard step (the flag is true for Down). Space and Next (Page Down) move a full screen
        /// forward, and Prior (Page Up) moves one back.
        /// </summary>
        public override bool ProcessCursorKey(Key key, ReaderViewModel viewModel, IDocumentPage documentPage)
        {
            switch (key)
            {
                case Key.Right:
                    m_pageScrollManager.ProcessHorizontalScrolling(viewModel, documentPage, false);
                    return true;
                case Key.Down:
                    m_pageScrollManager.ProcessKeyboardScrolling(viewModel, documentPage, true);
                    return true;
                case Key.Space:
                case Key.Next:
                    viewModel.NextScreen.Execute(null);
                    return true;
                case Key.Left:
                    m_pageScrollManager.ProcessHorizontalScrolling(viewModel, documentPage, true);
                    return true;
                case Key.Up:
                    m_pageScrollManager.ProcessKeyboardScrolling(viewModel, documentPage, false);
                    return true;
                case Key.Prior:
                    viewModel.PreviousScreen.Execute(null);
                    return true;
                default:
                    return false;
            }
        }

        public override void ApplyFontSizeSetting(Document doc)
        {
            // do nothing
        }

        /// <summary>
        /// Scroll buttons use the same PageScrollManager instance as wheel and arrow-key input.
        /// </summary>
        public override void ProcessScrollButtonPress(ReaderViewModel readerViewModel, IDocumentPage documentPage, bool isScrollDown)
        {
            m_pageScrollManager.ProcessScrollButtonPress(readerViewModel, documentPage, isScrollDown);
        }
    }
}
