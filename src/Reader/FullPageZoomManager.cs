/*
 * Zooms a rendered page image by a factor kept in m_zoomFactor, and the factor reaches the page
 * through the document's RecreateImage. A zoom mode either fixes the factor (fit to width, fit to
 * page, or one of four preset levels) or is null, in which case the stored factor is applied as it
 * stands. IncreaseZoomLevel and DecreaseZoomLevel switch the mode to null and step the factor.
 * UpdateZoomMode keeps the page's mode check in step with each change, and each path also sets
 * which scroll bars the page shows.
 */
using System;
using System.Globalization;
using System.Windows;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Pages;

namespace Fennovan.JalsaVel.Reader
{
    public class FullPageZoomManager : ZoomManager
    {
        /// <summary>
        /// Factors for ZoomLevel0 to ZoomLevel3 by position; the array must stay sorted ascending
        /// for the binary search in SwitchZoomLevel.
        /// </summary>
        private static readonly double[] s_zoomLevels = new double[] { 1.0, 1.25, 2.0, 4.0 };
        private const double c_minimumZoomFactor = .25;
        private const double c_maximumZoomFactor = 6.0;
        /// <summary>
        /// A power of two, so stepping from 1.0 stays exact: 40 steps reach 6.0 and 6 steps reach
        /// 0.25, so the limit comparisons land on the bounds exactly.
        /// </summary>
        private const double c_zoomStep = 0.125;

        /// <summary>
        /// Last applied factor; with a null mode ApplyZoom uses it as it stands, and the step
        /// methods start from it.
        /// </summary>
        private double m_zoomFactor = 1.0;

        //---------------------------------------------------------------------
        #region Constructor
        public FullPageZoomManager(ZoomManager previousZoomManager, Document document, IDocumentPage documentPage)
            : base(previousZoomManager, document, documentPage)
        {
        }
        #endregion

        protected override ZoomModes? InitializeZoomMode()
        {
            // Custom is no fixed mode: the zoom factor is applied as it stands.
            return LastSelectedZoomMode == ZoomModes.Custom ? (ZoomModes?) null : LastSelectedZoomMode;
        }

        //---------------------------------------------------------------------
        #region UpdateZoomModeIndicator
        /// <summary>
        /// Update the zoom mode indicator of the page.
        /// </summary>
        protected override void UpdateZoomModeIndicator(ZoomManager previousZoomManager)
        {
            m_documentPage.UpdateZoomModeCheck(
                previousZoomManager != null ? previousZoomManager.ZoomMode : null,
                ZoomMode);
        }
        #endregion

        //---------------------------------------------------------------------
        public override void UpdatePageRender()
        {
            // Reapplies a set mode so fit modes recompute against the current sizes; otherwise the
            // stored factor is kept.
            if (ZoomMode != null)
            {
                SwitchZoomMode(ZoomMode.Value);
            }
            else
            {
                ApplyZoom();
            }
        }

        //---------------------------------------------------------------------
        public override void SwitchZoomMode(ZoomModes zoomMode)
        {
            switch (zoomMode)
            {
                case ZoomModes.FitToWidth:
                    SetZoomToFitToWidth();
                    break;
                case ZoomModes.FitToPage:
                    SetZoomToFitToPage();
                    break;
                case ZoomModes.ZoomLevel0:
                case ZoomModes.ZoomLevel1:
                case ZoomModes.ZoomLevel2:
                case ZoomModes.ZoomLevel3:
                    SetZoom(zoomMode);
                    break;
                default:
                    throw new ArgumentException("Unrecognized zoom mode.");
            }

            base.SwitchZoomMode(zoomMode);
        }

        //---------------------------------------------------------------------
        public override void SwitchZoomLevel(string zoomLevelStr)
        {
            double zoomLevel;
            if (!Double.TryParse(zoomLevelStr, NumberStyles.Float, CultureInfo.InvariantCulture, out zoomLevel))
            {
                throw new ArgumentException(string.Format("SwitchZoomLevel() was called with a string parameter that cannot be parsed as a double."));
            }

            // Only an exact match counts: "2" gives index 2 (ZoomLevel2), while "1.5" gives a
            // negative index and throws. Parsing uses the invariant culture.
            int index = Array.BinarySearch(s_zoomLevels, zoomLevel);
            if (index < 0)
            {
                throw new ArgumentException(string.Format(
                    "The specified zoom level ({0:0.00}) has not been implemented.", zoomLevel));
            }

            // Relies on ZoomLevel0 to ZoomLevel3 being consecutive enum values in the same order
            // as s_zoomLevels.
            SwitchZoomMode(ZoomModes.ZoomLevel0 + index);
        }

        //---------------------------------------------------------------------
        private void SetZoomToFitToWidth()
        {
            Size imageSize = m_document.GetCurrentNaturalSize();
            // Width ratio only: an area 800 wide and an image 400 wide give 2.0, and any extra
            // height scrolls, hence only the vertical bar is shown.
            m_zoomFactor = m_documentPage.ImageDrawingAreaSize.Width / imageSize.Width;

            m_document.RecreateImage(null, m_zoomFactor);

            UpdateZoomMode(ZoomModes.FitToWidth);
            m_documentPage.ShowVerticalScrollBar = true;
            m_documentPage.ShowHorizontalScrollBar = false;
        }

        //---------------------------------------------------------------------
        private void SetZoomToFitToPage()
        {
            Size imageSize = m_document.GetCurrentNaturalSize();

            double fitWidthRatio = m_documentPage.ImageDrawingAreaSize.Width / imageSize.Width;
            double fitHeightRatio = m_documentPage.ImageDrawingAreaSize.Height / imageSize.Height;

            // The smaller ratio makes the whole image fit: an area of 800x600 and an image of
            // 400x400 give 2.0 and 1.5, so 1.5 is used and no scroll bars are needed.
            if (fitWidthRatio < fitHeightRatio)
            {
                m_zoomFactor = fitWidthRatio;
            }
            else
            {
                m_zoomFactor = fitHeightRatio;
            }

            m_document.RecreateImage(null, m_zoomFactor);

            UpdateZoomMode(ZoomModes.FitToPage);
            m_documentPage.ShowHorizontalScrollBar = false;
            m_documentPage.ShowVerticalScrollBar = false;
        }

        //---------------------------------------------------------------------
        public void SetZoom(ZoomModes zoomMode)
        {
            // Sets the mode before the factor; only the preset modes are valid here, since their
            // offset from ZoomLevel0 indexes s_zoomLevels.
            UpdateZoomMode(zoomMode);
            m_zoomFactor = s_zoomLevels[zoomMode - ZoomModes.ZoomLevel0];
            ApplyZoom();
        }

        //---------------------------------------------------------------------
        private void ApplyZoom()
        {
            // Both scroll bars are shown, because a free or preset factor can overflow the area in
            // either direction.
            m_document.RecreateImage(null, m_zoomFactor);
            m_documentPage.ShowVerticalScrollBar = true;
            m_documentPage.ShowHorizontalScrollBar = true;
        }

        //---------------------------------------------------------------------
        private void UpdateZoomMode(ZoomModes? newZoomMode)
        {
            // Keeps the old value so the page can uncheck it and check the new one.
            ZoomModes? oldZoomMode = ZoomMode;

            ZoomMode = newZoomMode;

            m_documentPage.UpdateZoomModeCheck(
                oldZoomMode,
                ZoomMode);
        }

        //---------------------------------------------------------------------
        public override void ResizeImage()
        {
            // Only the fit modes depend on the drawing area size; presets and a null mode keep
            // their factor on resize.
            if (ZoomMode != null)
            {
                if (ZoomMode.Value == ZoomModes.FitToPage)
                {
                    SetZoomToFitToPage();
                }
                else if (ZoomMode.Value == ZoomModes.FitToWidth)
                {
                    SetZoomToFitToWidth();
                }
            }
        }

        //---------------------------------------------------------------------
        public override void IncreaseZoomLevel()
        {
            // Clears any mode first, even when the step is refused at the limit, so the indicator
            // shows a free zoom.
            UpdateZoomMode(null);
            double currentZoom = m_zoomFactor;

            double newZoom = currentZoom + c_zoomStep;
            if (newZoom > c_maximumZoomFactor)
            {
                // Has already reached the maximum. No action needed.
                return;
            }

            m_zoomFactor = newZoom;
            ApplyZoom();

            // Update zoom buttons
            m_documentPage.IsZoomOutButtonEnabled = true;
            // Disables zoom in once another step would pass the maximum: from 5.875 the step lands
            // on 6.0, and 6.125 would exceed it.
            if (m_zoomFactor + c_zoomStep > c_maximumZoomFactor)
            {
                m_documentPage.IsZoomInButtonEnabled = false;
            }
        }

        //---------------------------------------------------------------------
        public override void DecreaseZoomLevel()
        {
            UpdateZoomMode(null);
            double currentZoom = m_zoomFactor;

            double newZoom = currentZoom - c_zoomStep;
            if (newZoom < c_minimumZoomFactor)
            {
                // Has already reached the minimum. No action needed.
                return;
            }

            m_zoomFactor = newZoom;
            ApplyZoom();

            // Update zoom buttons
            m_documentPage.IsZoomInButtonEnabled = true;
            // Disables zoom out the same way at the minimum: from 0.375 the step lands on 0.25,
            // and 0.125 would be below it.
            if (m_zoomFactor - c_zoomStep < c_minimumZoomFactor)
            {
                m_documentPage.IsZoomOutButtonEnabled = false;
            }
        }

        //---------------------------------------------------------------------
        public override void InitializeImage()
        {
            // Same choice as UpdatePageRender: a set mode is reapplied, otherwise the stored
            // factor is.
            if (ZoomMode != null)
            {
                SwitchZoomMode(ZoomMode.Value);
            }
            else
            {
                ApplyZoom();
            }
        }
    }
}
