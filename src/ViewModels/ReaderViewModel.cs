/*
 * Binds a loaded book to the reading page. It exposes commands, location text, book information,
 * notes and search results as bindable properties, and forwards paging, zooming, selection and
 * clicks to the Document and its page manager. CreateDocument must succeed before most members are
 * used, because it sets m_libraryItem, the zoom manager, DocumentPageManager and
 * m_documentPosition, and many methods use these without null checks. Annotations flow from the
 * item's AnnotationFile into m_notes, which is fetched again with the current type filter and
 * order after each add, delete or view change. Searches run on a native task and report back
 * through ShowMoreSearchHits, and the cloud sync identifier is read, copied and reset under its
 * own lock.
 */
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Fennovan.JalsaVel.ViewModels
{
    public class ReaderViewModel : ViewModelDoc
    {
        #region Private Fields

        /// <summary>
        /// Each command is created once in the constructor as a RelayCommand, and the getters below
        /// return these same instances. Whether a command is enabled comes from the predicate it
        /// was built with, not from any state kept on the field.
        /// </summary>
        private readonly ICommand m_nextScreenCommand;
        private readonly ICommand m_previousScreenCommand;
        private readonly ICommand m_createBookmarkCommand;
        private readonly ICommand m_fitToWidthCommand;
        private readonly ICommand m_fitToPageCommand;
        private readonly ICommand m_zoomCommand;
        private readonly ICommand m_defineCommand;
        private readonly ICommand m_highlightCommand;
        private readonly ICommand m_noteCommand;
        private readonly ICommand m_copyCommand;
        private readonly ICommand m_editNoteCommand;
        private readonly ICommand m_deleteNoteCommand;
        private readonly ICommand m_zoomInCommand;
        private readonly ICommand m_zoomOutCommand;
        private readonly ICommand m_backPageCommand;

        /// <summary>
        /// Set by CreateDocument, cleared by DeleteBook and UnloadBook. While it is null, the zoom
        /// commands are disabled, IsCopyAllowed returns false, and the information-tab properties
        /// fall back to empty values.
        /// </summary>
        private DocumentLibraryItem m_libraryItem;
        /// <summary>
        /// The current text selection. It is replaced by SelectText and disposed and set to null by
        /// RemoveTextSelection or RemoveSelectionAndHighlight. A null value disables the Note and
        /// Highlight commands.
        /// </summary>
        private SelectedText m_selectedText;
        private DocumentPosition m_documentPosition;
        /// <summary>
        /// The annotation type filter passed to GetAnnotations. CreateDocument resets it to null,
        /// and ChangeNoteType sets it.
        /// </summary>
        private AnnotationType? m_currentlyShowingNoteType;
        private AnnotationOrder m_currentlyShowingNoteOrder;
        /// <summary>
        /// The annotations currently listed, in the current filter and order. SelectedNoteIndex
        /// from the page is used directly as an index into this array, so it must stay in the same
        /// order as the Notes items built from it.
        /// </summary>
        private Annotation[] m_notes;
        /// <summary>
        /// Reloaded from the document by RefreshPermissions. When it is null, IsCopyAllowed places
        /// no excerpt limit and no permission is consumed.
        /// </summary>
        private PermissionSet m_permissionSet;
        /// <summary>
        /// Also serves as the lock object for every read, copy and reset of the sync identity. This
        /// keeps CreateDocument's reset and RetrieveCloudLastPosition's comparison from
        /// interleaving.
        /// </summary>
        private CloudSyncBookIdentifier m_cloudSyncBookIdentifier;
        private ZoomManager m_zoomManager;
        private SearchQuery m_searchQuery;
        /// <summary>
        /// Its CurrentlySearching flag is a test-and-set latch, guarded by locking on the guard
        /// itself. IsCurrentlySearching sets the flag and ShowMoreSearchHits clears it.
        /// </summary>
        private SearchGuard m_searchGuard;

        /// <summary>
        /// Link targets whose text begins with one of these names followed by a colon are handed to
        /// the operating system in ProcessMouseClick. For example, "mailto:x" matches, but
        /// "MAILTO:x" does not, because StartsWith is case-sensitive.
        /// </summary>
        private static readonly string[] s_acceptedUrlSchemes = { "http", "https", "ftp", "ftps", "mailto" };

        #endregion

        #region Public Properties

        public Pages.IDocumentPage DocumentPage { get; set; }
        public bool IsDocumentLoaded { get; private set; }
        public DocumentPageManager DocumentPageManager { get; private set; }

        #region Commands

        public ICommand NextScreen { get { return m_nextScreenCommand; } }
        public ICommand PreviousScreen { get { return m_previousScreenCommand; } }
        public ICommand CreateBookmark { get { return m_createBookmarkCommand; } }
        public ICommand FitToWidth { get { return m_fitToWidthCommand; } }
        public ICommand FitToPage { get { return m_fitToPageCommand; } }
        public ICommand Zoom { get { return m_zoomCommand; } }
        public ICommand Define { get { return m_defineCommand; } }
        public ICommand Highlight { get { return m_highlightCommand; } }
        public ICommand Note { get { return m_noteCommand; } }
        public ICommand Copy { get { return m_copyCommand; } }
        public ICommand EditNote { get { return m_editNoteCommand; } }
        public ICommand DeleteNote { get { return m_deleteNoteCommand; } }
        public ICommand ZoomIn { get { return m_zoomInCommand; } }
        public ICommand ZoomOut { get { return m_zoomOutCommand; } }
        public ICommand BackPage { get { return m_backPageCommand; } }

        #endregion

        public string Title { get { return m_libraryItem == null ? string.Empty : m_libraryItem.Name; } }

        #region Location Indicator Properties

        /// <summary>
        /// Formats the current and total page with the LocationMask resource. It returns an empty
        /// string until CreateDocument has set DocumentPageManager.
        /// </summary>
        public string LocationText
        {
            get
            {
                if (DocumentPageManager != null)
                {
                    int currentPage = DocumentPageManager.CurrentHumanReadablePage;
                    int totalPages = (int) DocumentPageManager.TotalPages;
                    return string.Format(App.GetString("LocationMask"), currentPage, totalPages);
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The (int) cast truncates the percentage toward zero when the value is fractional.
        /// </summary>
        public string PercentageText
        {
            get
            {
                if (DocumentPageManager == null)
                    return string.Empty;
                return string.Format(App.GetString("PercentageMask"),
                                     (int) DocumentPageManager.CurrentHumanReadablePercentage);
            }
        }

        public string CurrentHumanReadablePageText
        {
            get
            {
                if (DocumentPageManager == null)
                    return string.Empty;
                return DocumentPageManager.CurrentHumanReadablePage.ToString();
            }
        }

        public string TotalPagesText
        {
            get
            {
                if (DocumentPageManager == null)
                    return string.Empty;
                return string.Format(App.GetString("TotalPagesMask"), (int) DocumentPageManager.TotalPages);
            }
        }

        /// <summary>
        /// The range always starts at 1 and ends at the page manager's total page count.
        /// </summary>
        public string RangeString
        {
            get
            {
                if (DocumentPageManager == null)
                    return string.Empty;
                return string.Format(App.GetString("LocationRangeMask"), 1, (int) DocumentPageManager.TotalPages);
            }
        }

        #endregion

        #region Information Tab Properties

        public string BookTitle { get { return m_libraryItem == null ? string.Empty : m_libraryItem.Name; } }

        /// <summary>
        /// Returns a new array on each read, so a binding sees a fresh snapshot after TocItems is
        /// raised.
        /// </summary>
        public TocTreeViewItem[] TocItems { get { return m_tocItems.ToArray(); } }

        /// <summary>
        /// Wraps each annotation in a new list item on every read, in m_notes order. It returns
        /// null before any notes have been fetched.
        /// </summary>
        public AnnotationListBoxItem[] Notes
        {
            get
            {
                return m_notes == null
                           ? null
                           : m_notes.Select(a => new AnnotationListBoxItem(a, this)).ToArray();
            }
        }

        public string BookAuthor
        {
            get
            {
                return m_libraryItem == null
                           ? string.Empty
                           : m_libraryItem.ContentRecord.Metadata.Author;
            }
        }

        public string BookPublisher
        {
            get
            {
                return m_libraryItem == null
                           ? string.Empty
                           : m_libraryItem.ContentRecord.Metadata.Publisher;
            }
        }

        /// <summary>
        /// When the record has no LastRead entry, the current local time is shown instead of an
        /// empty value.
        /// </summary>
        public string BookLastReadDate
        {
            get
            {
                return m_libraryItem == null
                           ? string.Empty
                           : m_libraryItem.ContentRecord.LastRead == null
                                 ? AppSettings.ConvertDateTimeToFormattedString(DateTime.Now)
                                 : AppSettings.ConvertDateTimeToFormattedString(
                                     m_libraryItem.ContentRecord.LastRead.Date.ToLocalTime());
            }
        }

        public string BookDateAdded
        {
            get
            {
                return m_libraryItem == null
                           ? string.Empty
                           : AppSettings.ConvertDateTimeToFormattedString(
                               m_libraryItem.ContentRecord.AddDate.ToLocalTime());
            }
        }

        public string BookFormat
        {
            get
            {
                return m_libraryItem == null
                           ? string.Empty
                           : m_libraryItem.TypeCharacteristics.TypeName;
            }
        }

        public ImageSource BookImage { get { return m_libraryItem == null ? null : m_libraryItem.CoverImage; } }
        public bool IsLoan { get { return m_libraryItem != null && m_libraryItem.LoanExpirationDate.HasValue; } }

        public Visibility LoanVisibility
        {
            get
            {
                return m_libraryItem == null || m_libraryItem.LoanExpirationDate == null
                           ? Visibility.Collapsed
                           : Visibility.Visible;
            }
        }

        public string RemainingLoanDays
        {
            get
            {
                return m_libraryItem == null
                           ? string.Empty
                           : m_libraryItem.GetLoanExpirationTime(false);
            }
        }

        public string LoanExpirationDate
        {
            get
            {
                if (m_libraryItem == null || m_libraryItem.LoanExpirationDate == null)
                    return string.Empty;

                DateTime loanExpirationDate = m_libraryItem.LoanExpirationDate.Value;

                return string.Format(App.GetString("ExpirationDateMask"),
                                     AppSettings.ConvertDateTimeToFormattedString(loanExpirationDate));
            }
        }

        /// <summary>
        /// Each description gets a bullet and a space inserted at its start. It returns null if
        /// there is no permission set or the set has no descriptions.
        /// </summary>
        public string[] BookPermissionDescriptions
        {
            get
            {
                return m_permissionSet == null || m_permissionSet.PermissionsDescriptions == null
                           ? null
                           : m_permissionSet.PermissionsDescriptions.Select(s => s.Insert(0, "• ")).ToArray();
            }
        }

        public SearchResultContent[] FoundSearchTerms
        {
            get { return m_searchQuery == null ? null : m_searchQuery.Results; }
        }

        #endregion

        // Used to keep aspect ratio (for comics mainly)

        public double Height
        {
            // The Height and Width setters each build a new Size from the other current dimension.
            // Setting Width to 600 while Height is 800 stores 600×800 in Document.RenderedSize.
            get { return Document.RenderedSize.Height; }
            set
            {
                Document.RenderedSize = new Size(Width, value);
                OnPropertyChanged("Height");
            }
        }

        public ImageSource Image { get { return Document.Image; } }

        public Point ScaleFactor
        {
            get { return Document.ScaleFactor; }
            set
            {
                Document.ScaleFactor = value;
                OnPropertyChanged("ScaleFactor");
            }
        }

        public double Width
        {
            get { return Document.RenderedSize.Width; }
            set
            {
                Document.RenderedSize = new Size(value, Height);
                OnPropertyChanged("Width");
            }
        }

        public Rect[] SelectedRectangles { get { return m_selectedText == null ? null : m_selectedText.Rectangles; } }
        public IFont[] Fonts { get { return FontFamilySetting.Fonts; } }
        public AnnotationOrder CurrentlyShowingNoteOrder { get { return m_currentlyShowingNoteOrder; } }
        /// <summary>
        /// Null until CreateDocument creates a zoom manager.
        /// </summary>
        public ZoomModes? CurrentZoomMode { get { return m_zoomManager == null ? (ZoomModes?) null : m_zoomManager.ZoomMode; } }

        #endregion
        private List<TocTreeViewItem> m_tocItems = new List<TocTreeViewItem>();

        #region Constructors

        /// <summary>
        /// Each command's predicate is evaluated whenever WPF re-queries it. Zoom commands need a
        /// loaded item whose type allows zoom, Note and Highlight need a selection, and Define and
        /// Copy need IsCopyAllowed. Setting ScaleFactor through the property writes it to the
        /// Document and raises its change. The Document's UpdateImage event is routed to
        /// UpdateImage, which refreshes the size bindings and the page layout.
        /// </summary>
        public ReaderViewModel(Document doc, ViewModelLocator locator)
            : base(doc, locator)
        {
            IsDocumentLoaded = false;
            m_zoomManager = null;

            m_cloudSyncBookIdentifier = new CloudSyncBookIdentifier(this);
            m_searchGuard = new SearchGuard();

            m_nextScreenCommand = new RelayCommand(PerformNextScreen, () => true);
            m_previousScreenCommand = new RelayCommand(PerformPreviousScreen, () => true);
            m_createBookmarkCommand = new RelayCommand(PerformCreateBookmark, () => true);
            m_fitToPageCommand = new RelayCommand(PerformFitToPage, () => m_libraryItem != null && m_libraryItem.TypeCharacteristics.IsZoomAllowed);
            m_fitToWidthCommand = new RelayCommand(PerformFitToWidth, () => m_libraryItem != null && m_libraryItem.TypeCharacteristics.IsZoomAllowed);
            m_zoomCommand = new RelayCommand<string>(PerformZoom, str => m_libraryItem != null && m_libraryItem.TypeCharacteristics.IsZoomAllowed);
            m_defineCommand = new RelayCommand(PerformDefineCommand, () => IsCopyAllowed());
            m_noteCommand = new RelayCommand(PerformNoteCommand, () => m_selectedText != null);
            m_highlightCommand = new RelayCommand(PerformHighlightCommand, () => m_selectedText != null);
            m_copyCommand = new RelayCommand(PerformCopyCommand, () => IsCopyAllowed());
            m_editNoteCommand = new RelayCommand(PerformEditNoteCommand, () => IsEditableNoteSelected());
            m_deleteNoteCommand = new RelayCommand(PerformDeleteNoteCommand, () => true);
            m_zoomInCommand = new RelayCommand(PerformZoomIn, () => m_libraryItem != null && m_libraryItem.TypeCharacteristics.IsZoomAllowed);
            m_zoomOutCommand = new RelayCommand(PerformZoomOut, () => m_libraryItem != null && m_libraryItem.TypeCharacteristics.IsZoomAllowed);
            m_backPageCommand = new RelayCommand(PerformBackPageCommand, () => true);
            ScaleFactor = new Point(1.0, 1.0);

            doc.UpdateImage += UpdateImage;
        }

        #endregion

        #region ICommand Methods

        /// <summary>
        /// Copying needs a loaded item and a selection. If a permission set exists, it must also
        /// still grant Excerpt; a null set imposes no limit here.
        /// </summary>
        public bool IsCopyAllowed()
        {
            return m_libraryItem != null && m_selectedText != null &&
                (m_permissionSet == null || m_permissionSet.IsPermissionAvailable(PermissionType.Excerpt));
        }

        /// <summary>
        /// A copy of the sync identifier is taken under its lock and passed to the page manager.
        /// The indicators are refreshed only when the move actually happened.
        /// </summary>
        private void PerformNextScreen()
        {
            if (DocumentPageManager.NextScreen(CopyCurrentCloudSyncBookIdentifier()))
                UpdateLocationIndicators();
        }

        private void PerformPreviousScreen()
        {
            if (DocumentPageManager.PreviousScreen())
                UpdateLocationIndicators();
        }

        public void PerformCreateBookmark()
        {
            // Called with null instead of a selection range. The page number is shown in a toast
            // before UpdateAnnotations stores, saves and relists the annotation.
            Annotation annotation = Document.CreateAnnotation(null);
            DocumentPage.DisplayBookmarkToast(annotation.GetHumanReadablePageNumber(this));
            UpdateAnnotations(annotation);
        }

        /// <summary>
        /// m_zoomManager is created in CreateDocument together with m_libraryItem, whose presence
        /// gates the zoom commands. It is therefore set whenever these commands are enabled.
        /// </summary>
        public void PerformFitToWidth()
        {
            m_zoomManager.SwitchZoomMode(ZoomModes.FitToWidth);
        }

        public void PerformFitToPage()
        {
            m_zoomManager.SwitchZoomMode(ZoomModes.FitToPage);
        }

        public void PerformZoom(string factorStr)
        {
            m_zoomManager.SwitchZoomLevel(factorStr);
        }

        public void PerformZoomIn()
        {
            m_zoomManager.IncreaseZoomLevel();
        }

        public void PerformZoomOut()
        {
            m_zoomManager.DecreaseZoomLevel();
        }

        private void PerformDefineCommand()
        {
            // The range is read while m_selectedText is still set, because the Define command is
            // enabled only when IsCopyAllowed finds a selection.
            string term = Document.GetText(m_selectedText.Range);
            // The excerpt is charged before the dialog opens, and the set is reloaded so the shown
            // descriptions and the next IsCopyAllowed check see the reduced allowance. When
            // m_permissionSet is null, IsCopyAllowed still enables this command and nothing is
            // charged.
            if (m_permissionSet != null)
                m_permissionSet.ConsumePermission(PermissionType.Excerpt);
            RefreshPermissions();

            new DefineDialogBox(term)
            {
                Owner = DocumentPage.ContainingWindow
            }.Show();
        }

        private void PerformHighlightCommand()
        {
            // The annotation is created and saved first. The selection is then turned into a
            // persistent annotation highlight and released.
            UpdateAnnotations(Document.CreateAnnotation(m_selectedText.Range));
            RemoveSelectionAndHighlight();
        }

        private void PerformNoteCommand()
        {
            // The annotation is built from the range before RemoveSelectionAndHighlight disposes
            // the selection and sets it to null. Reversing these steps would read a null
            // selection.
            AnnotationDialogBox dialogBox = new AnnotationDialogBox(
                this, Document.CreateAnnotation(m_selectedText.Range), true);
            dialogBox.Owner = DocumentPage.ContainingWindow;
            // Fixes an issue where annotation would be highlighted until the user
            // selects other text.
            RemoveSelectionAndHighlight();
            // Modal, so the note is saved into the book it was written in.
            dialogBox.ShowDialog();
        }

        public void PerformCopyCommand()
        {
            // The text goes to the clipboard first, and the Excerpt allowance is charged
            // afterward. RefreshPermissions then reloads the set so the info tab and IsCopyAllowed
            // see the new state.
            string textSelection = Document.GetText(m_selectedText.Range);
            Clipboard.SetData(DataFormats.Text, textSelection);

            if (m_permissionSet != null)
                m_permissionSet.ConsumePermission(PermissionType.Excerpt);
            RefreshPermissions();
        }

        private void PerformEditNoteCommand()
        {
            // A negative index means nothing is selected in the notes list, and the command does
            // nothing.
            int index = DocumentPage.SelectedNoteIndex;
            if (index < 0)
                return;

            Annotation annotation = m_notes[index];
            AnnotationDialogBox dialogBox = new AnnotationDialogBox(this, annotation, false);
            dialogBox.Owner = DocumentPage.ContainingWindow;
            dialogBox.ShowDialog();

            // Raised after the modal dialog closes, so the list is rebuilt with the edited
            // annotation.
            OnPropertyChanged("Notes");
        }

        private void PerformDeleteNoteCommand()
        {
            int index = DocumentPage.SelectedNoteIndex;
            if (index < 0)
                return;

            Annotation annotation = m_notes[index];
            // Deletes by the annotation's own Index, not by its list position. The file is saved,
            // and m_notes is fetched again with the current filter and order.
            m_libraryItem.AnnotationFile.DeleteAnnotation(annotation.Index, Document);
            m_libraryItem.AnnotationFile.Save();
            m_notes = m_libraryItem.AnnotationFile.GetAnnotations(m_currentlyShowingNoteType,
                                                               m_currentlyShowingNoteOrder, this);
            OnPropertyChanged("Notes");

            // Analytics failures are swallowed, so the deletion, which is already saved, is not
            // interrupted.
            try
            {
                HighlightAnalyticsEvent evnt = new HighlightAnalyticsEvent(HighlightEventType.AnnotationDelete,
                    annotation, Document, m_libraryItem);
                AnalyticsEngine.Instance.AddAnalyticsEvent(evnt);
            }
            catch (Exception) { }
        }

        private void PerformBackPageCommand()
        {
            // Always refreshes the indicators, whether or not a back page existed.
            DocumentPageManager.ReturnToBackPage();
            UpdateLocationIndicators();
        }

        /// <summary>
        /// Bookmarks cannot be edited; only highlights and notes enable EditNote.
        /// </summary>
        private bool IsEditableNoteSelected()
        {
            int index = DocumentPage.SelectedNoteIndex;
            if (index < 0)
                return false;

            Annotation note = m_notes[index];
            return note != null && (note.Type == AnnotationType.Highlight || note.Type == AnnotationType.Note);
        }

        #endregion

        #region Document Navigation

        /// <summary>
        /// Does nothing when there is no record, no LastRead entry, or an empty stored bookmark.
        /// The jump does not add a back page, and the native location is disposed once the jump is
        /// done. m_libraryItem must already be set.
        /// </summary>
        public void NavigateToLastReadPosition()
        {
            if (m_libraryItem.ContentRecord == null || m_libraryItem.ContentRecord.LastRead == null ||
                string.IsNullOrEmpty(m_libraryItem.ContentRecord.LastRead.Bookmark))
                return;

            using (var location = Document.GetLocationFromBookmark(
                m_libraryItem.ContentRecord.LastRead.Bookmark))
            {
                NavigateToLocation(location, false);
            }
        }

        /// <summary>
        /// Raises the three location texts, then moves the page's slider to m_documentPosition's
        /// fraction. Changes are disabled temporarily on m_documentPosition just before the move.
        /// m_documentPosition must have been created by CreateDocument.
        /// </summary>
        private void UpdateLocationIndicators()
        {
            OnPropertyChanged("CurrentHumanReadablePageText");
            OnPropertyChanged("LocationText");
            OnPropertyChanged("PercentageText");

            m_documentPosition.TemporarilyDisableChanges();
            DocumentPage.UpdateLocationSliderPosition(m_documentPosition.HumanReadableFraction);
        }

        #endregion

        #region Display Rendering And Animation

        /// <summary>
        /// With no item loaded, the scroll bar is hidden. Otherwise the item's type decides.
        /// </summary>
        public void UpdateScrollBarVisibility()
        {
            if (m_libraryItem == null)
            {
                DocumentPage.ShowScrollBar = false;
                return;
            }

            m_libraryItem.TypeCharacteristics.UpdateScrollBarVisibility(DocumentPage);
        }

        /// <summary>
        /// Hooked to the page manager in CreateDocument and RecreateDocument, so any selection is
        /// dropped before the page changes.
        /// </summary>
        private void BeforePageChange()
        {
            RemoveTextSelection();
        }

        private void UpdatePageRender()
        {
            m_zoomManager.UpdatePageRender();
        }

        #endregion

        #region Display Overlays Methods

        /// <summary>
        /// Unlike RemoveTextSelection, this re-highlights the selected range with the Annotation
        /// highlight type before disposing the selection. It is used once the range has become an
        /// annotation.
        /// </summary>
        private void RemoveSelectionAndHighlight()
        {
            if (m_selectedText == null)
                return;

            m_selectedText.UnmarkSelectedText();
            DocumentPage.InvalidateSelection();
            m_selectedText.Range.HighlightType = HighlightType.Annotation;
            Document.HighlightRange(m_selectedText.Range);
            m_selectedText.Dispose();
            m_selectedText = null;
        }

        #endregion

        #region Annotations Methods

        /// <summary>
        /// Skipped when no item is loaded, because the resize strategy comes from the item's type.
        /// </summary>
        public void ResizeImage()
        {
            if (m_libraryItem != null)
                m_libraryItem.TypeCharacteristics.ResizeImage(this, DocumentPage, m_zoomManager);
        }

        public void RecreateImage(Size size) { Document.RecreateImage(size); }

        public void SaveAnnotationFile() { m_libraryItem.AnnotationFile.Save(); }

        /// <summary>
        /// Adds and saves the annotation, then fetches m_notes again with the current filter and
        /// order so the new one appears in the list. Analytics errors are ignored after the save.
        /// </summary>
        public void UpdateAnnotations(Annotation newAnnotation)
        {
            m_libraryItem.AnnotationFile.AddAnnotation(newAnnotation, Document);
            m_libraryItem.AnnotationFile.Save();

            // Reset the notes list so that newly created notes will be added.
            m_notes = m_libraryItem.AnnotationFile.GetAnnotations(m_currentlyShowingNoteType,
                                                               m_currentlyShowingNoteOrder, this);
            OnPropertyChanged("Notes");

            try
            {
                HighlightAnalyticsEvent evnt = new HighlightAnalyticsEvent(HighlightEventType.AnnotationAdd,
                    newAnnotation, Document, m_libraryItem);
                AnalyticsEngine.Instance.AddAnalyticsEvent(evnt);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Bookmarks have no range highlight, so there is nothing to remove for them.
        /// </summary>
        public void RemoveAnnotationHighlight(Annotation annotation)
        {
            if (annotation.Type == AnnotationType.Bookmark)
                return;

            Document.RemoveHighlight(annotation.CurrentRange);
        }

        #endregion

        #region Document Related Methods

        /// <summary>
        /// Handler for the Document's UpdateImage event, subscribed in the constructor. Raising
        /// Height and Width lets bindings read the new RenderedSize before the page forces a layout
        /// pass.
        /// </summary>
        private void UpdateImage(object o, EventArgs e)
        {
            OnPropertyChanged("Height");
            OnPropertyChanged("Width");
            DocumentPage.ForceLayout();
        }

        /// <summary>
        /// The slider value is passed to m_documentPosition, which must exist; CreateDocument
        /// creates it.
        /// </summary>
        public void UpdateBookPosition(double value) { m_documentPosition.SetPosition(value); }

        public void GoToCfi(string cfi, bool updateBackPageStack)
        {
            DocumentPageManager.JumpToCfi(cfi, updateBackPageStack);
            UpdateLocationIndicators();
        }

        public void GoToPage(double page, bool updateBackPageStack)
        {
            DocumentPageManager.JumpToPage(page, updateBackPageStack);
            UpdateLocationIndicators();
        }

        public void GoToHumanReadablePage(int page)
        {
            DocumentPageManager.CurrentHumanReadablePage = page;
            UpdateLocationIndicators();
        }

        /// <summary>
        /// The range is inclusive on both ends. With 250 pages, 1 and 250 pass, while 0 and 251
        /// fail.
        /// </summary>
        public bool IsPageWithinHumanReadableRange(int page)
        {
            return page >= 1 && page <= (int) DocumentPageManager.TotalPages;
        }

        /// <summary>
        /// Null-checked so it can run before any document has been created.
        /// </summary>
        public void DisablePositionChanges()
        {
            if (m_documentPosition != null)
                m_documentPosition.ChangesEnabled = false;
        }

        #endregion

        #region Document setup and teardown

        /// <summary>
        /// The whole setup runs under the sync-identifier lock, so a concurrent
        /// RetrieveCloudLastPosition compares against either the old identity or the new one. If
        /// Document.Create fails, the method returns false before any field is changed.
        /// RefreshPermissions must come before ResetIdentifier, because the resource id is read
        /// from the reloaded m_permissionSet.
        /// </summary>
        public bool CreateDocument(DocumentLibraryItem libraryItem)
        {
            lock (m_cloudSyncBookIdentifier)
            {
                if (!Document.Create(libraryItem))
                    return false;

                m_libraryItem = libraryItem;

                // The previous zoom manager is passed in so the item's type can build the new one
                // from it.
                m_zoomManager = m_libraryItem.TypeCharacteristics.CreateZoomManager(
                    m_zoomManager, Document, DocumentPage);
                m_libraryItem.TypeCharacteristics.SetMainWindowControls(DocumentPage);
                m_libraryItem.TypeCharacteristics.CreateImage(this, DocumentPage, m_zoomManager);

                // Annotations are loaded and drawn onto the new document before paging starts, so
                // the first page shows them.
                m_libraryItem.AnnotationFile.Load();
                m_libraryItem.AnnotationFile.HighlightAnnotations(Document);

                DocumentPageManager = Document.PageManager;
                DocumentPageManager.UpdatePageRenderMethod = UpdatePageRender;
                DocumentPageManager.BeforePageChangeMethod = BeforePageChange;

                // Created after DocumentPageManager is set, because it is built from it.
                m_documentPosition = new DocumentPosition(this, DocumentPageManager);

                Document.IsSpineRightToLeft();

                IsDocumentLoaded = true;
                OnPropertyChanged("CurrentHumanReadablePageText");
                OnPropertyChanged("LocationText");
                OnPropertyChanged("PercentageText");
                OnPropertyChanged("TotalPagesText");

                // Enable position changes.
                // Need this after returning from background.
                m_documentPosition.ChangesEnabled = true;

                // Information tab.
                OnPropertyChanged("BookTitle");

                // Cleared before refilling, so items from a previously open book are not kept.
                m_tocItems.Clear();
                Document.TOCItems.ForEach(t => m_tocItems.Add(new TocTreeViewItem(t)));
                OnPropertyChanged("TocItems");

                // The notes view is reset to the default type filter and location order for each
                // newly opened book.
                DocumentPage.ResetNoteType();
                m_currentlyShowingNoteOrder = AnnotationOrder.ByLocation;
                m_currentlyShowingNoteType = null;
                m_notes = m_libraryItem.AnnotationFile.GetAnnotations(m_currentlyShowingNoteType,
                                                                   m_currentlyShowingNoteOrder, this);
                OnPropertyChanged("Notes");
                OnPropertyChanged("BookAuthor");
                OnPropertyChanged("BookPublisher");
                OnPropertyChanged("BookLastReadDate");
                OnPropertyChanged("BookDateAdded");
                OnPropertyChanged("BookFormat");
                OnPropertyChanged("BookImage");
                OnPropertyChanged("LoanVisibility");
                OnPropertyChanged("RemainingLoanDays");
                OnPropertyChanged("LoanExpirationDate");
                OnPropertyChanged("IsLoan");
                RefreshPermissions();

                // Search tab.
                if (m_searchQuery != null)
                    m_searchQuery.Dispose();
                m_searchQuery = null;
                OnPropertyChanged("FoundSearchTerms");

            	// Cloud sync id reset.
            	m_cloudSyncBookIdentifier.ResetIdentifier(m_libraryItem.Filename,
            	                                          m_permissionSet != null
            	                                              ? m_permissionSet.ResourceId
            	                                              : string.Empty);
            }

            return true;
        }

        /// <summary>
        /// The bookmark is captured before Document.Create replaces the rendering state, so the
        /// reader can return to the same spot. On failure, the old fields are left as they were.
        /// The already loaded annotation file is reused rather than loaded again.
        /// </summary>
        public void RecreateDocument()
        {
            string bookmark = Document.GetBookmarkFromCurrentLocation();
            if (!Document.Create(m_libraryItem))
                return; // Bail on error.
            m_libraryItem.TypeCharacteristics.CreateImage(this, DocumentPage, m_zoomManager);
            // The new renderer starts without highlights, so the saved ones are drawn again.
            m_libraryItem.AnnotationFile.HighlightAnnotations(Document);

            DocumentPageManager = Document.PageManager;
            // The new page manager gets the same render and page-change hooks; without them, zoom
            // rendering and selection clearing would stop.
            DocumentPageManager.UpdatePageRenderMethod = UpdatePageRender;
            DocumentPageManager.BeforePageChangeMethod = BeforePageChange;
            // The return to the same place is no jump, so it records no back page.
            DocumentPageManager.JumpToCfi(bookmark, false);

            // Reapplied because the recreated document does not keep the previous font size.
            ApplyFontSizeSetting();

            // TOC selection is suspended while the tree items are rebuilt and raised, then
            // resumed.
            DocumentPage.SuspendTableOfContentsSelection();

            m_tocItems.Clear();
            Document.TOCItems.ForEach(t => m_tocItems.Add(new TocTreeViewItem(t)));
            OnPropertyChanged("TocItems");

            DocumentPage.ResumeTableOfContentsSelection();
        }

        #endregion

        #region Search methods

        /// <summary>
        /// A null term would throw on Length. An empty term skips the prefix check and is searched
        /// as is. Any previous query is disposed, and the first batch of hits is fetched on a
        /// native task, with ShowMoreSearchHits run when it finishes.
        /// </summary>
        public void Search(string searchTerm)
        {
            string cleanTerm = searchTerm;
            // A leading U+FEFF is removed from the term.
            if (cleanTerm.Length > 0 && cleanTerm[0] == 0xFEFF) // Gets rid of the byte order marker that was present.
                cleanTerm = cleanTerm.Substring(1);

            try
            {
                SearchAnalyticsEvent evnt = new SearchAnalyticsEvent(m_libraryItem, cleanTerm);
                AnalyticsEngine.Instance.AddAnalyticsEvent(evnt);
            }
            catch (Exception) { }

            if (m_searchQuery != null)
                m_searchQuery.Dispose();
            m_searchQuery = new SearchQuery(cleanTerm, Document);
            NativeCommandExecutor.Instance.ExecuteNativeTask(GetMoreSearchHits, null, ShowMoreSearchHits);
        }

        /// <summary>
        /// Test-and-set under the guard's lock. A false return means the caller now owns the search
        /// flag, and ShowMoreSearchHits releases it after results are shown.
        /// </summary>
        public bool IsCurrentlySearching()
        {
            lock (m_searchGuard)
            {
                if (m_searchGuard.CurrentlySearching)
                    return true;

                m_searchGuard.CurrentlySearching = true;
                return false;
            }
        }

        /// <summary>
        /// Runs as the native task. Its null return is ignored by ShowMoreSearchHits.
        /// </summary>
        private object GetMoreSearchHits(object obj)
        {
            m_searchQuery.FindMoreHits();
            return null;
        }

        private void ShowMoreSearchHits(object result)
        {
            OnPropertyChanged("FoundSearchTerms");
            // The list is shown with a flag for whether there are hits and one for whether more of
            // the book remains to search. The guard is released only after this.
            DocumentPage.ShowSearchResultsList(!m_searchQuery.NoHits, !m_searchQuery.WasBookFullySearched);
            lock (m_searchGuard)
            {
                m_searchGuard.CurrentlySearching = false;
            }
        }

        /// <summary>
        /// Continues the current query. It does not set the search guard itself, so callers check
        /// it through IsCurrentlySearching first.
        /// </summary>
        public void FindMoreSearchHits()
        {            
            NativeCommandExecutor.Instance.ExecuteNativeTask(GetMoreSearchHits, null, ShowMoreSearchHits);            
        }

        /// <summary>
        /// The previously current result is lowlighted before the jump, and the new one is
        /// highlighted after it. The jump records a back page. A negative index is ignored.
        /// </summary>
        public void NavigateToSearchResult(int index)
        {
            if (index < 0)
                return;

            m_searchQuery.LowlightCurrentResult();
            NavigateToLocation(m_searchQuery.GetResultLocation(index), true);
            m_searchQuery.HighlightResult(index);
        }

        #endregion

        #region Table of Contents methods

        /// <summary>
        /// Single path for location jumps, always followed by an indicator refresh.
        /// </summary>
        public void NavigateToLocation(Interop.Location location, bool updateBackPageStack)
        {
            DocumentPageManager.JumpToLocation(location, updateBackPageStack);
            UpdateLocationIndicators();
        }

        /// <summary>
        /// Only the text before the first " : " separator is used as the CFI. For example, "X : Y"
        /// navigates to "X".
        /// </summary>
        public void NavigateToBookmark(string bookmark)
        {
            string cfi = bookmark.Split(new string[] { " : " },
                                        StringSplitOptions.RemoveEmptyEntries)[0];
            DocumentPageManager.NavigateToBookmark(cfi);
            UpdateLocationIndicators();
        }

        public void NavigateToRange(Interop.Range range)
        {
            // Works asynchronously. NavigateToRangeDone is the callback passed to the Document.
            Document.HighlightAndNavigateToRange(range, NavigateToRangeDone);
        }

        private void NavigateToRangeDone(object rangeObj)
        {
            OnPropertyChanged("CurrentPage");
        }

        #endregion

        #region Text selection and UI methods

        public Interop.Location HitTest(double x, double y)
        {
            return Document.HitTest(x, y);
        }

        /// <summary>
        /// Stores the new selection and marks it in the document. Clearing is done through
        /// RemoveTextSelection.
        /// </summary>
        public void SelectText(Interop.Range range)
        {
            m_selectedText = new SelectedText(range, Document);
            m_selectedText.MarkSelectedText();
        }

        public void RemoveTextSelection()
        {
            if (m_selectedText == null)
                return;

            m_selectedText.UnmarkSelectedText();
            m_selectedText.Dispose();
            m_selectedText = null;
        }

        /// <summary>
        /// Two word selections are built from the same location, one scanning backward and one
        /// forward. Both are disposed by the using blocks on every return path.
        /// </summary>
        public void SelectWord(Interop.Location location)
        {
            using (var backwardSelection = new WordSelection(Document, location, false))
            using (var forwardSelection = new WordSelection(Document, location, true))
            {
                // Do not select a word if the two points were not valid.
                if (!backwardSelection.IsValid || !forwardSelection.IsValid)
                    return;

                if (backwardSelection.PointsToSameLocations(forwardSelection))
                {
                    // Happens when the user manages to click on a space
                    // overlapping the previous and following words.
                    SelectText(backwardSelection.GetRange());
                    return;
                }

                // Adding diff to breakLocation will move the location to either the start or
                // the end of the word it was called with. We are determining here which of
                // the word ends produces shorter (due to a smaller diff value) ranges.
                if (backwardSelection.Diff > forwardSelection.Diff)
                    SelectText(backwardSelection.GetRange());
                else
                    SelectText(forwardSelection.GetRange());
            }
        }

        #endregion

        /// <summary>
        /// Stores the local path of the open book, the current bookmark and its page number, and
        /// adds the reading time to the total. With a start time of 10:00:00 UTC and a current time
        /// of 10:05:30 UTC, 330 seconds are added; fractional seconds are dropped by the int cast.
        /// The start time must be in UTC, because it is subtracted from UtcNow.
        /// </summary>
        public void SaveLastReadPosition()
        {
            if (m_libraryItem == null)
                return;

            PersistentSettings.Instance.LastDocumentName = m_libraryItem.ContentRecord.Uri.LocalPath;
            string bookmark = Document.GetBookmarkFromCurrentLocation();
            string pagenumber = ((int)Document.GetPageNumberFromBookmark(bookmark)).ToString();
            m_libraryItem.ContentRecord.LastRead = new DocumentLastRead(bookmark, pagenumber);

            if (DocumentPage.BookReadingStartTime != null)
            {
            	var deltaTime = DateTime.UtcNow - (DateTime) DocumentPage.BookReadingStartTime;
            	m_libraryItem.ContentRecord.PrivateData.TotalTimeSpent += (int) deltaTime.TotalSeconds;
            }

            m_libraryItem.Save();
        }

        /// <summary>
        /// Does nothing when no item is loaded.
        /// </summary>
        public void SaveFirstReadDate()
        {
            if (m_libraryItem == null)
                return;

            m_libraryItem.ContentRecord.PrivateData.SetFirstReadDate();
        }

        public void UpdateFontList() { OnPropertyChanged("Fonts"); }

        public void ShowPageNumbers(bool shouldShow) { Document.ShowPageNumbers(shouldShow); }

        public void ApplyFontSizeSetting()
        {
            m_libraryItem.TypeCharacteristics.ApplyFontSizeSetting(Document);
        }

        public bool IsPointInLinkBox(Point position)
        {
            return DocumentPageManager.IsPointInsideLinkBox(position);
        }

        /// <summary>
        /// Does nothing unless the page manager allows navigation. The back page is captured before
        /// the click is handled, so it records the page the user was on.
        /// </summary>
        public void ProcessMouseClick(Point position)
        {
            if (!DocumentPageManager.CheckIfNavigationIsPossible())
                return;

            // Create a new back page before we possibly navigate away from this page.
            // It will be added to the book reader's back page stack below (if needed).
            var backPage = new BackPage(DocumentPageManager);

            // The navigation flag is cleared before the event, so CheckNavigationFlag reports only
            // navigation caused by this click.
            Document.ResetNavigationFlag();

            // Make the click into an event.
            var oneClickEvent = NativeCommandExecutor.Instance.CreateMouseEvent(3, 1, 0,
                (int) position.X, (int) position.Y);

            // Execute the click event.
            Reader.ErrorHandler.Instance.IgnoreNextRmsdkError();
            Document.HandleEvent(oneClickEvent);
            Reader.ErrorHandler.Instance.DoNotIgnoreNextRmsdkError();

            // Determines if the click navigated us to a new page.
            bool didNavigate = Document.CheckNavigationFlag();

            // Get the pointer to last mouse location info.
            var mouseLocationInfo = Document.GetLastMouseLocationInfo();

            // Get the URL from the mouse location info.
            int urlSize = NativeCommandExecutor.Instance.GetLinkUrlSize(mouseLocationInfo);
            // The buffer capacity is the reported URL size plus two, and that capacity is passed
            // as the buffer limit to GetLinkUrl.
            var stringBuilder = new StringBuilder(urlSize + 2); // +2 for the null terminating character.
            NativeCommandExecutor.Instance.GetLinkUrl(mouseLocationInfo, stringBuilder, stringBuilder.Capacity);
            string url = stringBuilder.ToString();

            // A URL with an accepted scheme is opened by the operating system and ends the method,
            // with no back page or indicator update. Other URLs fall through to the internal
            // navigation check.
            if (!string.IsNullOrEmpty(url))
            {
                // External URL. Let the OS figure out where to redirect the user.
                foreach (string scheme in s_acceptedUrlSchemes)
                {
                    if (url.StartsWith(scheme + ":"))
                    {
                        Process.Start(url);
                        return;
                    }
                }
            }

            // The back page is pushed only when the click really moved the reader to another
            // place.
            if (didNavigate)
            {
                // Internal URL, update the displayed page.
                DocumentPageManager.UpdatePositionRelatedItems();

                // Now that the click has been processed, we can add the previously
                // created back page to the book reader's back page stack.
                DocumentPageManager.UpdateBackPageStack(backPage);

                UpdateLocationIndicators();
            }
        }

        #region LibraryItem Methods related to deletion, unloading, or returning

        /// <summary>
        /// The document is unloaded before the item's files are deleted. Afterward, m_libraryItem
        /// is null, so item-dependent properties return empty values.
        /// </summary>
        public void DeleteBook()
        {
            Document.Unload();
            m_libraryItem.Delete();
            m_libraryItem = null;
        }

        /// <summary>
        /// Returns whatever ReturnLoan reports. The returner is disposed either way.
        /// </summary>
        public bool ReturnBook()
        {
            using (var loanReturner = new LoanReturner(m_libraryItem.ContentRecord.PrivateData.LoanId))
            {
                return loanReturner.ReturnLoan();
            }
        }

        /// <summary>
        /// Safe to call repeatedly or with nothing loaded.
        /// </summary>
        public void UnloadBook()
        {
            if (Document != null)
                Document.Unload();
            if (m_libraryItem != null)
                m_libraryItem = null;
        }

        #endregion

        #region Annotation Reading Methods

        /// <summary>
        /// The current order is kept; only the type filter changes before m_notes is fetched again.
        /// </summary>
        public void ChangeNoteType(AnnotationType? annotationType)
        {
            m_currentlyShowingNoteType = annotationType;
            m_notes = m_libraryItem.AnnotationFile.GetAnnotations(m_currentlyShowingNoteType,
                                                               m_currentlyShowingNoteOrder, this);
            OnPropertyChanged("Notes");
        }

        /// <summary>
        /// The current type filter is kept; only the order changes.
        /// </summary>
        public void ChangeNoteOrder(AnnotationOrder annotationOrder)
        {
            m_currentlyShowingNoteOrder = annotationOrder;
            m_notes = m_libraryItem.AnnotationFile.GetAnnotations(m_currentlyShowingNoteType,
                                                               m_currentlyShowingNoteOrder, this);

            OnPropertyChanged("Notes");
        }

        #endregion

        #region Permissions

        /// <summary>
        /// Replaces the set with a fresh one from the document. It runs after every excerpt charge
        /// and after export, so IsCopyAllowed and the info tab use current numbers.
        /// </summary>
        private void RefreshPermissions()
        {
            m_permissionSet = Document.RefreshPermissions();
            OnPropertyChanged("BookPermissionDescriptions");
        }

        #endregion

        public void ProcessMouseWheel(MouseWheelEventArgs e)
        {
            m_libraryItem.TypeCharacteristics.ProcessMouseWheel(this, DocumentPage, e);
        }

        /// <summary>
        /// A DocumentReadAnalyticsEvent is created with the didStartReading flag and the current
        /// library item, and queued on the AnalyticsEngine singleton.
        /// </summary>
        public void RegisterDocumentAnalyticsEvent(bool didStartReading)
        {
            DocumentReadAnalyticsEvent evnt = new DocumentReadAnalyticsEvent(didStartReading, m_libraryItem);
            AnalyticsEngine.Instance.AddAnalyticsEvent(evnt);
        }

        /// <summary>
        /// Failures while recording are swallowed, so an analytics error does not interrupt the
        /// caller.
        /// </summary>
        public void RegisterAnnotationUpdateAnalyticsEvent(Annotation updatedAnnotation)
        {
            try
            {
                HighlightAnalyticsEvent evnt = new HighlightAnalyticsEvent(HighlightEventType.AnnotationUpdate,
                    updatedAnnotation, Document, m_libraryItem);
                AnalyticsEngine.Instance.AddAnalyticsEvent(evnt);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The caller passes a snapshot taken earlier with CopyCurrentCloudSyncBookIdentifier. If
        /// the live identifier has changed by the time the reply arrives, the result is dropped. It
        /// returns null on any exception, on a changed book, or when the save timestamp was already
        /// seen.
        /// </summary>
        public PageResultToken RetrieveCloudLastPosition(CloudSyncBookIdentifier originalCloudSyncBookIdentifier)
        {
            // Just do safety here since we're mainly hitting a network address.
            try
            {
            	// This value may not be accurate, so we are running a check in the
            	// RetrieveLastPage method to make sure.
            	string cfi = Document.GetCfiFromCurrentLocation();

                PageResultToken pageResult = CloudService.Instance.RetrieveLastPage(
                    originalCloudSyncBookIdentifier, cfi);

                lock (m_cloudSyncBookIdentifier)
                {
                    // If the identifier has been changed due to a change in documents
                    // (as the network request is in progress), we will ignore the newly loaded
                    // last page state (if it exists).
                    if (m_cloudSyncBookIdentifier.Identifier != originalCloudSyncBookIdentifier.Identifier)
                        return null;
                }

                // The same result has already been seen once. Do not prompt the user twice.
                long saveDate = pageResult.SaveDate;
                // Each returned timestamp is queued, so the same saved position is offered at most
                // once.
                if (m_libraryItem.ContentRecord.PrivateData.TimestampQueue.IsTimestrampPresent(saveDate))
                    return null;

                // Enqueue the returned result timestamp so that we can recognize the same
                // timestamp later.
                m_libraryItem.ContentRecord.PrivateData.TimestampQueue.EnqueueTimestamp(saveDate);

                // Return position information.
                return pageResult;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a new copy made under the lock, so the caller keeps a stable identity to compare
        /// against later.
        /// </summary>
        public CloudSyncBookIdentifier CopyCurrentCloudSyncBookIdentifier()
        {
            lock (m_cloudSyncBookIdentifier)
            {
            	return new CloudSyncBookIdentifier(m_cloudSyncBookIdentifier);
            }
        }

        public void ResetCloudSyncBookIdentifier()
        {
            lock (m_cloudSyncBookIdentifier)
            {
                m_cloudSyncBookIdentifier.ResetIdentifier();
            }
        }

        /// <summary>
        /// Any modifier key held makes this return false without calling the type's handler.
        /// </summary>
        public bool ProcessCursorKey(Key key)
        {
        	return Keyboard.Modifiers == ModifierKeys.None &&
                   m_libraryItem.TypeCharacteristics.ProcessCursorKey(key, this, DocumentPage);
        }

        public void SwitchZoomMode(ZoomModes zoomMode)
        {
            m_zoomManager.SwitchZoomMode(zoomMode);
        }

        public bool AreThereExportableNotes()
        {
            return m_libraryItem.AnnotationFile.AreThereExportableNotes;
        }

        /// <summary>
        /// The current note order and permission set are passed to the export. Permissions are then
        /// reloaded so the descriptions reflect any change the export made.
        /// </summary>
        public void ExportAnnotationFile(string filename)
        {
            m_libraryItem.ExportAnnotationFile(filename, m_currentlyShowingNoteOrder, this, m_permissionSet);
            RefreshPermissions();
        }

        /// <summary>
        /// The type of the loaded item decides how a scroll button press moves the view.
        /// </summary>
        public void ProcessScrollButtonPress(bool isScrollDown)
        {
            m_libraryItem.TypeCharacteristics.ProcessScrollButtonPress(this, DocumentPage, isScrollDown);
        }
    }
}
