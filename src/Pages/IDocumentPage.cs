using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// What the reading screen exposes to code that drives it, such as zoom, search, notes,
    /// scrolling and navigation.
    /// </summary>
    public interface IDocumentPage
    {
        #region Properties

        /// <summary>
        /// Size of the actual image drawing area.
        /// </summary>
        Size ImageDrawingAreaSize { get; }

        /// <summary>
        /// Get or set a value that whether to show the scroll bars in the current doc page.
        /// </summary>
        bool ShowScrollBar { set; }

        /// <summary>
        /// Get or set a value that whether to show horizonal scroll bar in the current doc page.
        /// </summary>
        bool ShowHorizontalScrollBar { set; }

        /// <summary>
        /// Get or set a value that whether to show vertical scroll bar in the current doc page.
        /// </summary>
        bool ShowVerticalScrollBar { set; }

        /// <summary>
        /// The window containing this page.
        /// </summary>
        Window ContainingWindow { get; }
        
        /// <summary>
        /// Gets the index of the currently selected note, or -1 if none selected.
        /// </summary>
        int SelectedNoteIndex { get; }
        
        /// <summary>
        /// Gets the time the book was started being read. This is null if there is no book being
        /// read or they are on the book browser screen.
        /// </summary>
        DateTime? BookReadingStartTime { get; }

        /// <summary>
        /// Get or set a value that whether to enable the zoom in button.
        /// </summary>
        bool IsZoomInButtonEnabled { set; }

        /// <summary>
        /// Get or set a value that whether to enable the zoom out button.
        /// </summary>
        bool IsZoomOutButtonEnabled { set; }

        /// <summary>
        /// Get the scroll viewer control in the current doc page.
        /// </summary>
        ScrollViewer ScrollViewerControl { get; }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Forces the current doc page to be laid out again.
        /// </summary>
        void ForceLayout();

        /// <summary>
        /// Called when the zoom mode is changed to update the check mark in the zoom button.
        /// </summary>
        /// <param name="previousZoomMode">The previous zoom mode</param>
        /// <param name="newZoomMode">The new zoom mode</param>
        void UpdateZoomModeCheck(ZoomModes? previousZoomMode, ZoomModes? newZoomMode);

        /// <summary>
        /// Invalidates the current selection within the document.
        /// </summary>
        void InvalidateSelection();

        /// <summary>
        /// Update the slider position on the screen.
        /// </summary>
        /// <param name="position">The new position.</param>
        void UpdateLocationSliderPosition(double position);

        /// <summary>
        /// Changes the image container margins.
        /// </summary>
        /// <param name="newMargin">The new margin size.</param>
        void ChangeImageContainerMargin(int? newMargin);

        /// <summary>
        /// Resets note type.
        /// </summary>
        void ResetNoteType();

        /// <summary>
        /// Changes the background color.
        /// </summary>
        /// <param name="color">The new color to change to.</param>
        void ChangeBackgroundColor(Color color);

        /// <summary>
        /// Shows the search results list.
        /// </summary>
        /// <param name="listNotEmpty">true if the list isn't empty.</param>
        /// <param name="showMoreButton">true to show the more button, otherwise false.</param>
        void ShowSearchResultsList(bool listNotEmpty, bool showMoreButton);

        /// <summary>
        /// Show/hide zoom buttons.
        /// </summary>
        /// <param name="showButtons">If true shows otherwise hides.</param>
        void ShowZoomButtons(bool showButtons);

        /// <summary>
        /// Enlarge the font size.
        /// </summary>
        void EnlargeFontSize();

        /// <summary>
        /// Decrease the font size.
        /// </summary>
        void DecreaseFontSize();

        /// <summary>
        /// Display the toast when the bookmark is added or deleted.
        /// </summary>
        /// <param name="pageNum">The page number of a new bookmark.</param>
        void DisplayBookmarkToast(string pageNum);

        /// <summary>
        /// Sets the scroll viewer's background.
        /// </summary>
        /// <param name="backgroundBrush">The color.</param>
        void SetScrollViewerBackground(SolidColorBrush backgroundBrush);

        /// <summary>
        /// Suspend the table of contents selection changed event.
        /// </summary>
        void SuspendTableOfContentsSelection();

        /// <summary>
        /// Resume the table of contents selection changed event.
        /// </summary>
        void ResumeTableOfContentsSelection();

        /// <summary>
        /// Display the back button with the specified page.
        /// </summary>
        /// <param name="backButtonPage">The page to go back to. If null don't show the button.</param>
        void DisplayBackButton(int? backButtonPage);

        #endregion
    }
}
