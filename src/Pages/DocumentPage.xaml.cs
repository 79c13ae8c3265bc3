using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;

using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// The reading screen: the page image in a scroll viewer, the location bar, the side panels
    /// (contents, notes, book information, search) and the reading commands, all bound to the
    /// locator's ReaderViewModel.
    /// </summary>
    public partial class DocumentPage : Page, IDocumentPage
    {
        private const double c_bookmarkToastSeconds = 2.0;

        private readonly DocPageLeftPanelController m_leftPanelController;
        private readonly DispatcherTimer m_bookmarkToastTimer;

        private DocumentSettings m_documentSettings;
        private DateTime? m_bookReadingStartTime;
        private bool m_isTocSelectionSuspended;
        private bool m_isNoteFilterResetting;

        /// <summary>
        /// Where the mouse went down on the page text; the selection runs from here to the mouse.
        /// </summary>
        private Location m_selectionStart;
        private bool m_isTextSelectedByMouse;

        #region Properties

        private ReaderViewModel ViewModel
        {
            get { return ((ViewModelLocator) FindResource("viewModelLocator")).ReaderViewModel; }
        }

        /// <summary>
        /// The scroll viewer's visible area less the image container's margins.
        /// </summary>
        public Size ImageDrawingAreaSize
        {
            get
            {
                Thickness margin = ImageContainer.Margin;
                return new Size(Math.Max(0.0, PageScrollViewer.ViewportWidth - margin.Left - margin.Right),
                                Math.Max(0.0, PageScrollViewer.ViewportHeight - margin.Top - margin.Bottom));
            }
        }

        public bool ShowScrollBar
        {
            set
            {
                ShowHorizontalScrollBar = value;
                ShowVerticalScrollBar = value;
            }
        }

        /// <summary>
        /// Shown means shown when the image overflows, which is what PageScrollManager tests.
        /// </summary>
        public bool ShowHorizontalScrollBar
        {
            set { PageScrollViewer.HorizontalScrollBarVisibility = value ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled; }
        }

        public bool ShowVerticalScrollBar
        {
            set { PageScrollViewer.VerticalScrollBarVisibility = value ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled; }
        }

        public Window ContainingWindow
        {
            get { return Window.GetWindow(this); }
        }

        public int SelectedNoteIndex
        {
            get { return NotesListBox.SelectedIndex; }
        }

        public DateTime? BookReadingStartTime
        {
            get { return m_bookReadingStartTime; }
        }

        public bool IsZoomInButtonEnabled
        {
            set { ZoomInButton.IsEnabled = value; }
        }

        public bool IsZoomOutButtonEnabled
        {
            set { ZoomOutButton.IsEnabled = value; }
        }

        public ScrollViewer ScrollViewerControl
        {
            get { return PageScrollViewer; }
        }

        #endregion

        public DocumentPage()
        {
            ViewModel.DocumentPage = this;
            InitializeComponent();

            m_leftPanelController = new DocPageLeftPanelController();
            m_leftPanelController.AddLeftPanelItem(DocPageLeftPanel.Contents,
                new StackPanelLeftPanelItem(ContentsPanel, LeftPanelTitle, "ContentsPanelTitle"));
            m_leftPanelController.AddLeftPanelItem(DocPageLeftPanel.Notes,
                new StackPanelLeftPanelItem(NotesPanel, LeftPanelTitle, "NotesPanelTitle"));
            m_leftPanelController.AddLeftPanelItem(DocPageLeftPanel.BookInfo,
                new StackPanelLeftPanelItem(BookInfoPanel, LeftPanelTitle, "BookInfoPanelTitle"));
            m_leftPanelController.AddLeftPanelItem(DocPageLeftPanel.Search,
                new StackPanelLeftPanelItem(SearchPanel, LeftPanelTitle, "SearchPanelTitle"));

            m_bookmarkToastTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(c_bookmarkToastSeconds) };
            m_bookmarkToastTimer.Tick += OnBookmarkToastTimerTick;

            // The scroll bars' line buttons raise Click; they turn pages at the ends of a PDF page.
            PageScrollViewer.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnScrollBarButtonClick));
        }

        #region Opening and leaving a book

        /// <summary>
        /// Loads the book into the reader view model and starts a reading session; the caller
        /// then navigates to this page. Returns false, with nothing changed on the page, when the
        /// book cannot be loaded.
        /// </summary>
        public bool OpenBook(DocumentLibraryItem libraryItem)
        {
            ReaderViewModel viewModel = ViewModel;
            if (!viewModel.CreateDocument(libraryItem))
                return false;

            m_documentSettings = libraryItem.TypeCharacteristics.CreateSettingsObject(viewModel, this);

            // The new book has its own back page stack, zoom manager and search.
            DisplayBackButton(null);
            IsZoomInButtonEnabled = true;
            IsZoomOutButtonEnabled = true;
            SearchTextBox.Clear();
            SearchResultsListBox.Visibility = Visibility.Collapsed;
            NoSearchResultsText.Visibility = Visibility.Collapsed;
            MoreSearchResultsButton.Visibility = Visibility.Collapsed;

            // Moved without a position change; the last read position below moves it again.
            LocationSlider.ValueChanged -= OnLocationSliderValueChanged;
            LocationSlider.Value = 0.0;
            LocationSlider.ValueChanged += OnLocationSliderValueChanged;

            // CreateDocument leaves the font size setting to the caller (RecreateDocument applies
            // it itself), and it is applied before the jump so the page found is the right one.
            viewModel.ApplyFontSizeSetting();
            viewModel.NavigateToLastReadPosition();
            viewModel.SaveFirstReadDate();

            m_bookReadingStartTime = DateTime.UtcNow;
            viewModel.RegisterDocumentAnalyticsEvent(true);

            OfferCloudLastPosition();
            return true;
        }

        /// <summary>
        /// Asks the sync server for the book's position on another device, off the UI thread, and
        /// offers to go there. RetrieveCloudLastPosition returns null when there is nothing to
        /// offer, including when another book was opened meanwhile.
        /// </summary>
        private void OfferCloudLastPosition()
        {
            if (!CloudService.Instance.IsEnabled)
                return;

            ReaderViewModel viewModel = ViewModel;
            CloudSyncBookIdentifier cloudSyncBookIdentifier = viewModel.CopyCurrentCloudSyncBookIdentifier();
            Task.Run(() =>
            {
                PageResultToken pageResult = viewModel.RetrieveCloudLastPosition(cloudSyncBookIdentifier);
                if (pageResult == null)
                    return;

                Dispatcher.BeginInvoke(new Action(() =>
                    new CloudSyncDialogBox(pageResult, viewModel) { Owner = ContainingWindow }.ShowDialog()));
            });
        }

        private void OnLibraryClick(object sender, RoutedEventArgs e)
        {
            CloseBook();
            NavigationService.Navigate(App.Instance.LibraryPage);
        }

        /// <summary>
        /// Ends the reading session when the book is left for the library or the program exits.
        /// </summary>
        public void CloseBook()
        {
            ReaderViewModel viewModel = ViewModel;
            // A selection belongs to this book, so it does not carry over to the next one.
            viewModel.RemoveTextSelection();
            // Saved while BookReadingStartTime still holds the session start, so the reading time
            // is added.
            viewModel.SaveLastReadPosition();
            viewModel.RegisterDocumentAnalyticsEvent(false);
            CloudService.Instance.FlushPageTurn();
            viewModel.DisablePositionChanges();
            m_bookReadingStartTime = null;
        }

        private void OnDocumentPageLoaded(object sender, RoutedEventArgs e)
        {
            // Keys reach the page through the focused scroll viewer.
            PageScrollViewer.Focus();
        }

        #endregion

        #region Page image, scrolling and keys

        public void ForceLayout()
        {
            PageImage.InvalidateMeasure();
            UpdateLayout();
        }

        public void ChangeImageContainerMargin(int? newMargin)
        {
            ImageContainer.Margin = new Thickness(newMargin ?? 0);
        }

        public void ChangeBackgroundColor(Color color)
        {
            ImageContainer.Background = new SolidColorBrush(color);
        }

        public void SetScrollViewerBackground(SolidColorBrush backgroundBrush)
        {
            PageScrollViewer.Background = backgroundBrush;
        }

        private void OnPageScrollViewerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ViewModel.ResizeImage();
        }

        private void OnPageScrollViewerPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ViewModel.ProcessMouseWheel(e);
        }

        private void OnScrollBarButtonClick(object sender, RoutedEventArgs e)
        {
            RepeatButton button = e.OriginalSource as RepeatButton;
            if (button == null)
                return;

            if (button.Command == ScrollBar.LineDownCommand)
                ViewModel.ProcessScrollButtonPress(true);
            else if (button.Command == ScrollBar.LineUpCommand)
                ViewModel.ProcessScrollButtonPress(false);
        }

        /// <summary>
        /// Cursor and page keys turn or scroll the page, except while the side panel (search box,
        /// lists) or the zoom menu has the keyboard.
        /// </summary>
        private void OnDocumentPagePreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (LeftPanel.IsKeyboardFocusWithin || e.OriginalSource is MenuItem)
                return;

            if (ViewModel.ProcessCursorKey(e.Key))
                e.Handled = true;
        }

        #endregion

        #region Location

        public void UpdateLocationSliderPosition(double position)
        {
            // The change this causes reaches UpdateBookPosition, which ignores it; an unchanged
            // value raises no change, so it is handed on here to use up that one ignored change.
            if (LocationSlider.Value == position)
                ViewModel.UpdateBookPosition(position);
            LocationSlider.Value = position;
        }

        private void OnLocationSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ViewModel.UpdateBookPosition(e.NewValue);
        }

        private void OnGoToPageClick(object sender, RoutedEventArgs e)
        {
            new LocationDialogBox(ViewModel) { Owner = ContainingWindow }.ShowDialog();
        }

        public void DisplayBackButton(int? backButtonPage)
        {
            if (backButtonPage == null)
            {
                BackButton.Visibility = Visibility.Collapsed;
                return;
            }

            BackButton.Content = string.Format("Back to page {0}", backButtonPage.Value);
            BackButton.Visibility = Visibility.Visible;
        }

        #endregion

        #region Text selection and links

        /// <summary>
        /// A press starts a selection at the text under the mouse; a double click selects the word
        /// there.
        /// </summary>
        private void OnPageImageMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PageScrollViewer.Focus();
            ViewModel.RemoveTextSelection();
            ClearSelectionStart();
            m_isTextSelectedByMouse = false;

            Point position = e.GetPosition(PageImage);
            Location location = ViewModel.HitTest(position.X, position.Y);
            if (!IsValidLocation(location))
                return;

            if (e.ClickCount == 2)
            {
                // WordSelection takes its own references to the location.
                ViewModel.SelectWord(location);
                location.Dispose();
                m_isTextSelectedByMouse = true;
                return;
            }

            m_selectionStart = location;
            PageImage.CaptureMouse();
        }

        private void OnPageImageMouseMove(object sender, MouseEventArgs e)
        {
            Point position = e.GetPosition(PageImage);
            if (m_selectionStart == null || e.LeftButton != MouseButtonState.Pressed)
            {
                PageImage.Cursor = ViewModel.IsPointInLinkBox(position) ? Cursors.Hand : null;
                return;
            }

            Location location = ViewModel.HitTest(position.X, position.Y);
            if (!IsValidLocation(location))
                return;

            ViewModel.RemoveTextSelection();
            int comparison = NativeCommandExecutor.Instance.CompareLocations(m_selectionStart, location);
            if (comparison == 0)
            {
                location.Dispose();
                m_isTextSelectedByMouse = false;
                return;
            }

            // The range owns both ends and the selection disposes it; the start keeps its own
            // reference for the next move.
            Location start = new Location(m_selectionStart);
            ViewModel.SelectText(comparison < 0 ? new Range(start, location) : new Range(location, start));
            m_isTextSelectedByMouse = true;
        }

        /// <summary>
        /// A press and release without selecting text is a click, which follows a link if there
        /// is one.
        /// </summary>
        private void OnPageImageMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PageImage.ReleaseMouseCapture();
            ClearSelectionStart();

            if (!m_isTextSelectedByMouse)
                ViewModel.ProcessMouseClick(e.GetPosition(PageImage));
        }

        public void InvalidateSelection()
        {
            PageImage.ReleaseMouseCapture();
            ClearSelectionStart();
            m_isTextSelectedByMouse = false;
        }

        private void ClearSelectionStart()
        {
            if (m_selectionStart == null)
                return;

            m_selectionStart.Dispose();
            m_selectionStart = null;
        }

        private static bool IsValidLocation(Location location)
        {
            return location != null && (IntPtr) location != IntPtr.Zero;
        }

        #endregion

        #region Bookmarks

        public void DisplayBookmarkToast(string pageNum)
        {
            BookmarkToastText.Text = string.Format("Bookmark added on page {0}", pageNum);
            BookmarkToast.Visibility = Visibility.Visible;
            m_bookmarkToastTimer.Stop();
            m_bookmarkToastTimer.Start();
        }

        private void OnBookmarkToastTimerTick(object sender, EventArgs e)
        {
            m_bookmarkToastTimer.Stop();
            BookmarkToast.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region Zoom, font size and settings

        public void UpdateZoomModeCheck(ZoomModes? previousZoomMode, ZoomModes? newZoomMode)
        {
            MenuItem previousMenuItem = GetZoomModeMenuItem(previousZoomMode);
            if (previousMenuItem != null)
                previousMenuItem.IsChecked = false;

            MenuItem newMenuItem = GetZoomModeMenuItem(newZoomMode);
            if (newMenuItem != null)
                newMenuItem.IsChecked = true;
        }

        /// <summary>
        /// Custom zoom and no zoom mode have no menu item.
        /// </summary>
        private MenuItem GetZoomModeMenuItem(ZoomModes? zoomMode)
        {
            if (zoomMode == null)
                return null;

            switch (zoomMode.Value)
            {
                case ZoomModes.FitToPage:
                    return FitToPageMenuItem;
                case ZoomModes.FitToWidth:
                    return FitToWidthMenuItem;
                case ZoomModes.ZoomLevel0:
                    return ZoomLevel0MenuItem;
                case ZoomModes.ZoomLevel1:
                    return ZoomLevel1MenuItem;
                case ZoomModes.ZoomLevel2:
                    return ZoomLevel2MenuItem;
                case ZoomModes.ZoomLevel3:
                    return ZoomLevel3MenuItem;
                default:
                    return null;
            }
        }

        /// <summary>
        /// PDF pages get the zoom buttons; reflowed text gets the font size buttons instead.
        /// </summary>
        public void ShowZoomButtons(bool showButtons)
        {
            ZoomButtons.Visibility = showButtons ? Visibility.Visible : Visibility.Collapsed;
            FontSizeButtons.Visibility = showButtons ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Steps the font size setting as the settings dialog does, and reloads the book.
        /// </summary>
        public void EnlargeFontSize()
        {
            if (UserSettings.Instance.FontSizeSetting.IsSettingAtMax)
                return;

            m_documentSettings.ChangeFontSize(UserSettings.Instance.FontSizeSetting.Setting + FontSizeZoomManager.FontSizeDelta);
            UserSettings.Instance.Save();
        }

        public void DecreaseFontSize()
        {
            if (UserSettings.Instance.FontSizeSetting.IsSettingAtMin)
                return;

            m_documentSettings.ChangeFontSize(UserSettings.Instance.FontSizeSetting.Setting - FontSizeZoomManager.FontSizeDelta);
            UserSettings.Instance.Save();
        }

        private void OnEnlargeFontSizeClick(object sender, RoutedEventArgs e)
        {
            EnlargeFontSize();
        }

        private void OnDecreaseFontSizeClick(object sender, RoutedEventArgs e)
        {
            DecreaseFontSize();
        }

        private void OnSettingsClick(object sender, RoutedEventArgs e)
        {
            m_documentSettings.OpenSettingsDialog(this);
        }

        #endregion

        #region Left panel

        private void OnContentsClick(object sender, RoutedEventArgs e)
        {
            ToggleLeftPanel(DocPageLeftPanel.Contents);
        }

        private void OnNotesClick(object sender, RoutedEventArgs e)
        {
            ToggleLeftPanel(DocPageLeftPanel.Notes);
        }

        private void OnBookInfoClick(object sender, RoutedEventArgs e)
        {
            ToggleLeftPanel(DocPageLeftPanel.BookInfo);
        }

        private void OnSearchPanelClick(object sender, RoutedEventArgs e)
        {
            ToggleLeftPanel(DocPageLeftPanel.Search);
        }

        /// <summary>
        /// Shows the panel, or closes the side panel when that panel is already shown.
        /// </summary>
        private void ToggleLeftPanel(DocPageLeftPanel panel)
        {
            if (m_leftPanelController.CurrentActiveItemIndex == (int) panel)
                m_leftPanelController.ActivateItem(null);
            else
                m_leftPanelController.ActivateItem(panel);

            LeftPanel.Visibility = m_leftPanelController.CurrentActiveItemIndex == null
                                       ? Visibility.Collapsed
                                       : Visibility.Visible;
        }

        #endregion

        #region Table of contents

        public void SuspendTableOfContentsSelection()
        {
            m_isTocSelectionSuspended = true;
        }

        public void ResumeTableOfContentsSelection()
        {
            m_isTocSelectionSuspended = false;
        }

        private void OnTocSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (m_isTocSelectionSuspended)
                return;

            // The selection is cleared when the items are replaced.
            TocTreeViewItem item = e.NewValue as TocTreeViewItem;
            if (item == null)
                return;

            ViewModel.NavigateToLocation(item.TocItem.Location, true);
        }

        #endregion

        #region Notes

        /// <summary>
        /// Puts the filter back to all types; the order goes back to by location too, as
        /// CreateDocument does right after this call. The view model reloads the notes itself.
        /// </summary>
        public void ResetNoteType()
        {
            m_isNoteFilterResetting = true;
            NoteTypeComboBox.SelectedIndex = 0;
            NoteOrderComboBox.SelectedIndex = 0;
            m_isNoteFilterResetting = false;
        }

        private void OnNoteTypeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_isNoteFilterResetting)
                return;

            ComboBoxItem item = (ComboBoxItem) NoteTypeComboBox.SelectedItem;
            ViewModel.ChangeNoteType((AnnotationType?) item.Tag);
        }

        private void OnNoteOrderSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_isNoteFilterResetting)
                return;

            ComboBoxItem item = (ComboBoxItem) NoteOrderComboBox.SelectedItem;
            ViewModel.ChangeNoteOrder((AnnotationOrder) item.Tag);
        }

        private void OnNoteSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is cleared whenever the notes are reloaded.
            AnnotationListBoxItem item = NotesListBox.SelectedItem as AnnotationListBoxItem;
            if (item == null)
                return;

            ViewModel.NavigateToBookmark(item.Annotation.Start);
        }

        private void OnExportNotesClick(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.AreThereExportableNotes())
                return;

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = "Text files (*.txt)|*.txt";
            dialog.DefaultExt = ".txt";
            dialog.FileName = ViewModel.BookTitle;

            App.Instance.DialogService.NewDialogOpened();
            bool? result = dialog.ShowDialog(ContainingWindow);
            App.Instance.DialogService.DialogClosed();

            if (result != true)
                return;

            ViewModel.ExportAnnotationFile(dialog.FileName);
        }

        #endregion

        #region Search

        private void OnSearchClick(object sender, RoutedEventArgs e)
        {
            StartSearch();
        }

        private void OnSearchTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;

            e.Handled = true;
            StartSearch();
        }

        /// <summary>
        /// Search throws on an empty term. IsCurrentlySearching marks a search as started when it
        /// returns false, and the view model clears the mark when the hits are shown.
        /// </summary>
        private void StartSearch()
        {
            if (string.IsNullOrEmpty(SearchTextBox.Text) || ViewModel.IsCurrentlySearching())
                return;

            ViewModel.Search(SearchTextBox.Text);
        }

        private void OnMoreSearchResultsClick(object sender, RoutedEventArgs e)
        {
            if (ViewModel.IsCurrentlySearching())
                return;

            ViewModel.FindMoreSearchHits();
        }

        public void ShowSearchResultsList(bool listNotEmpty, bool showMoreButton)
        {
            SearchResultsListBox.Visibility = listNotEmpty ? Visibility.Visible : Visibility.Collapsed;
            NoSearchResultsText.Visibility = listNotEmpty ? Visibility.Collapsed : Visibility.Visible;
            MoreSearchResultsButton.Visibility = showMoreButton ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnSearchResultSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores -1, the index after the results are replaced.
            ViewModel.NavigateToSearchResult(SearchResultsListBox.SelectedIndex);
        }

        #endregion
    }
}
