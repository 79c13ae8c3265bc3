/*
 * Zooms text by changing the page's font size instead of scaling an image. Zoom in and zoom out
 * call the page's font enlarge and decrease methods, the manager reports no zoom mode, and the
 * render, resize, image and zoom-level calls do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Pages;

namespace Fennovan.JalsaVel.Reader
{
    public class FontSizeZoomManager : ZoomManager
    {
        private const int c_fontSizeDelta = 1;

        /// <summary>
        /// Exposes the constant font step of one as a public static value.
        /// </summary>
        public static int FontSizeDelta 
        { 
            get { return c_fontSizeDelta; }
        }

        //---------------------------------------------------------------------
        #region Constructor
        public FontSizeZoomManager(
            ZoomManager previousZoomManager, 
            Document document, 
            IDocumentPage documentPage)
            : base(previousZoomManager, document, documentPage)
        {
        }
        #endregion

        protected override ZoomModes? InitializeZoomMode()
        {
            return null;
        }

        protected override void UpdateZoomModeIndicator(ZoomManager previousZoomManager)
        {
            // Passes the previous manager's mode as the old value and null as the new one, so the
            // page clears its mode check when this manager takes over.
            m_documentPage.UpdateZoomModeCheck(
                previousZoomManager != null ? previousZoomManager.ZoomMode : null,
                null);
        }

        public override void UpdatePageRender()
        {
        }

        public override void SwitchZoomLevel(string zoomLevelStr)
        {
        }

        public override void ResizeImage()
        {
        }

        public override void IncreaseZoomLevel()
        {
            m_documentPage.EnlargeFontSize();
        }

        public override void DecreaseZoomLevel()
        {
            m_documentPage.DecreaseFontSize();
        }

        public override void InitializeImage()
        {
        }
    }
}
