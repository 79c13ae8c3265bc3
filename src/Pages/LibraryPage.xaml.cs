using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.NetMessaging;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Interaction logic for LibraryPage.xaml
    /// </summary>
    public partial class LibraryPage : Page, ILibraryPage
    {
        #region Constants

        /// <summary>
        /// The string resource with the title of the now reading panel.
        /// </summary>
        private const string c_nowReadingTitleKey = "NowReadingPanelTitle";

        #endregion

        #region Variables

        /// <summary>
        /// The background of the page tool bars.
        /// </summary>
        private static readonly Brush s_toolbarBackground = Brushes.WhiteSmoke;

        /// <summary>
        /// Decides which actions go ahead in the current mode.
        /// </summary>
        private LibraryPageMode m_libraryPageMode;

        /// <summary>
        /// Shows and hides the left panel items.
        /// </summary>
        private readonly LibPageLeftPanelController m_leftPanelController;

        /// <summary>
        /// The thumbnails and list buttons; the first is on while thumbnails are shown.
        /// </summary>
        private readonly RadioButtonPair m_viewButtons;

        /// <summary>
        /// The item whose delete button was clicked, while the delete command runs in delete mode.
        /// </summary>
        private DocumentListBoxItem m_itemChosenForDeletion;

        #endregion

        #region Properties

        /// <summary>
        /// Checks the update server for messages; set by the application.
        /// </summary>
        public MessageCenter MessageCenter { get; set; }

        /// <summary>
        /// The window containing this page.
        /// </summary>
        public Window ContainingWindow
        {
            get { return Window.GetWindow(this); }
        }

        /// <summary>
        /// The view models of the application.
        /// </summary>
        private ViewModelLocator Locator
        {
            get { return (ViewModelLocator)FindResource("viewModelLocator"); }
        }

        /// <summary>
        /// The library view model.
        /// </summary>
        private LibraryViewModel ViewModel
        {
            get { return Locator.LibraryViewModel; }
        }

        #endregion

        #region Constructor

        public LibraryPage()
        {
            InitializeComponent();

            m_libraryPageMode = new NormalLibraryPageMode(this);

            m_leftPanelController = new LibPageLeftPanelController();
            m_leftPanelController.AddLeftPanelItem(LibPageLeftPanel.NowReading,
                new LibPageLeftPanelItem(NowReadingPanel, LeftPanelTitle, c_nowReadingTitleKey, CloseNowReadingPanel));

            m_viewButtons = new RadioButtonPair(ViewThumbnailsButton, ViewListButton, true);

            ApplyImageBackground(Toolbar);

            // Only the stores with a configured address get a button.
            if (LibraryBrowserPage.IsWebViewActive(0))
            {
                WebView0Button.Visibility = Visibility.Visible;
            }
            if (LibraryBrowserPage.IsWebViewActive(1))
            {
                WebView1Button.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gives a tool bar grid the library's background.
        /// </summary>
        /// <param name="grid">The grid to paint.</param>
        public static void ApplyImageBackground(Grid grid)
        {
            grid.Background = s_toolbarBackground;
        }

        /// <summary>
        /// Closes the now reading panel.
        /// </summary>
        public void CloseNowReadingPanel()
        {
            m_leftPanelController.ActivateItem((LibPageLeftPanel?)null);
            LeftPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Called from the library page manager when the delete mode is exited.
        /// </summary>
        public void ExitDeleteMode()
        {
            m_libraryPageMode = m_libraryPageMode.GetNextLibraryPageMode();
            ViewModel.ExitDeleteMode();
            ToggleLibraryViewButton.IsChecked = false;
        }

        /// <summary>
        /// Saves the new book order and shows it in the order combo box when asked.
        /// </summary>
        public void UpdateBookOrder(DocumentLibraryOrder oldOrder, DocumentLibraryOrder newOrder, bool updateOrderComboBox)
        {
            PersistentSettings.Instance.DocumentOrder = newOrder;

            if (updateOrderComboBox)
            {
                OrderComboBox.SelectedIndex = (int)newOrder;
            }
        }

        /// <summary>
        /// Return the selected item of the shown list; in delete mode, the item being deleted.
        /// </summary>
        public DocumentListBoxItem GetSelectedItem()
        {
            if (!m_libraryPageMode.IsItemListSelectable)
            {
                return m_itemChosenForDeletion;
            }

            if (m_viewButtons.IsFirstButtonOn)
            {
                return ThumbnailsListBox.SelectedItem as DocumentListBoxItem;
            }

            // The list shows the item names, in the same order as the view model's items.
            LibraryItem libraryItem = ViewModel.GetLibraryItem(BooksListBox.SelectedIndex);
            return libraryItem == null ? null : libraryItem.CreateListBoxItem(false);
        }

        public bool ShouldProcessOpenAscmFileCommand()
        {
            return m_libraryPageMode.ShouldProcessOpenAscmFileCommand();
        }

        public bool ShouldProcessAddBookCommand()
        {
            return m_libraryPageMode.ShouldProcessAddBookCommand();
        }

        public bool ShouldProcessDeleteBookCommand()
        {
            return m_libraryPageMode.ShouldProcessDeleteBookCommand();
        }

        public bool ShouldProcessShowItemInfoCommand()
        {
            return m_libraryPageMode.ShouldProcessShowItemInfoCommand();
        }

        /// <summary>
        /// Loads the book into the reader, moves to its last read position and shows the document
        /// page.
        /// </summary>
        /// <param name="libraryItem">The book to open.</param>
        public void OpenBook(LibraryItem libraryItem)
        {
            DocumentLibraryItem documentLibraryItem = ViewModel.GetDocumentLibraryItem(libraryItem);
            if (documentLibraryItem == null)
            {
                return;
            }

            // A book on screen ends its reading session first, as leaving it for the library does.
            NavigationWindow window = (NavigationWindow)App.Instance.MainWindow;
            bool isReading = window.Content == App.Instance.DocumentPage;
            if (isReading)
            {
                App.Instance.DocumentPage.CloseBook();
            }

            // The document page loads the book and runs its own opening steps.
            if (!App.Instance.DocumentPage.OpenBook(documentLibraryItem))
            {
                if (isReading)
                {
                    window.Navigate(this);
                }
                return;
            }

            ViewModel.NowReadingItem = documentLibraryItem;
            ViewModel.RefreshNowReadingData();

            // Books may be opened while another page is shown, so the window navigates.
            window.Navigate(App.Instance.DocumentPage);
        }

        /// <summary>
        /// Shows the no now reading book text, or the now reading book when there is one.
        /// </summary>
        public void ResetNoNowReadingBookTextbox(bool displayTextbox)
        {
            NoNowReadingBookTextBox.Visibility = displayTextbox ? Visibility.Visible : Visibility.Collapsed;
            NowReadingBookButton.Visibility = displayTextbox ? Visibility.Collapsed : Visibility.Visible;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Shows delete buttons on the thumbnails and turns item selection off.
        /// </summary>
        private void EnterDeleteMode()
        {
            m_libraryPageMode = new DeleteBooksLibraryPageMode(this);
            ViewModel.EnterDeleteMode();
            ToggleLibraryViewButton.IsChecked = true;

            // Only the thumbnails carry delete buttons.
            ShowThumbnails(true);
        }

        /// <summary>
        /// Shows the thumbnails or the list.
        /// </summary>
        private void ShowThumbnails(bool showThumbnails)
        {
            m_viewButtons.IsFirstButtonOn = showThumbnails;
            ThumbnailsListBox.Visibility = showThumbnails ? Visibility.Visible : Visibility.Collapsed;
            BooksListBox.Visibility = showThumbnails ? Visibility.Collapsed : Visibility.Visible;
        }

        #endregion

        #region Event Handlers

        private void OnLibraryPageLoaded(object sender, RoutedEventArgs e)
        {
            // The view model reads App.LibraryPage when it is made, so it is taken only once the
            // page exists; the saved order is applied the first time.
            if (DataContext == null)
            {
                DataContext = ViewModel;
                ViewModel.SwitchOrder(PersistentSettings.Instance.DocumentOrder, true);
            }

            // Coming back from a book changes its position.
            ViewModel.RefreshNowReadingData();
        }

        private void OnViewThumbnailsClick(object sender, RoutedEventArgs e)
        {
            if (!m_libraryPageMode.ShouldProcessOnViewThumbnailsClick())
            {
                return;
            }

            ShowThumbnails(true);
        }

        private void OnViewListClick(object sender, RoutedEventArgs e)
        {
            if (!m_libraryPageMode.ShouldProcessOnViewListClick())
            {
                return;
            }

            ShowThumbnails(false);
        }

        private void OnListDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!m_libraryPageMode.ShouldProcessOnListDoubleClick())
            {
                return;
            }

            DocumentListBoxItem listBoxItem = GetSelectedItem();
            if (listBoxItem != null)
            {
                OpenBook(listBoxItem.LibraryItem);
            }
        }

        /// <summary>
        /// Switches delete mode on and off.
        /// </summary>
        private void OnToggleLibraryViewButtonClick(object sender, RoutedEventArgs e)
        {
            if (!m_libraryPageMode.ShouldProcessOnToggleLibraryViewButtonClick())
            {
                return;
            }

            if (m_libraryPageMode is DeleteBooksLibraryPageMode)
            {
                ExitDeleteMode();
            }
            else
            {
                EnterDeleteMode();
            }
        }

        private void OnDocumentOrderChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_libraryPageMode.ShouldProcessOnDocumentOrderChanged() || (OrderComboBox.SelectedIndex < 0))
            {
                return;
            }

            // The combo box is also set by UpdateBookOrder, which has already switched the order.
            DocumentLibraryOrder newOrder = (DocumentLibraryOrder)OrderComboBox.SelectedIndex;
            if (newOrder != PersistentSettings.Instance.DocumentOrder)
            {
                ViewModel.SwitchOrder(newOrder, false);
            }
        }

        private void OnLeftPanelCloseClick(object sender, RoutedEventArgs e)
        {
            if (!m_libraryPageMode.ShouldProcessOnLeftPanelCloseClick())
            {
                return;
            }

            CloseNowReadingPanel();
        }

        /// <summary>
        /// Opens the now reading panel; a second click closes it.
        /// </summary>
        private void OnOpenNowReadingClick(object sender, RoutedEventArgs e)
        {
            if (!m_libraryPageMode.ShouldProcessOnOpenNowReadingClick())
            {
                return;
            }

            m_leftPanelController.ActivateItem(LibPageLeftPanel.NowReading);
            LeftPanel.Visibility = m_leftPanelController.CurrentPanel == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OnAppPreferencesClick(object sender, RoutedEventArgs e)
        {
            if (!m_libraryPageMode.ShouldProcessOnAppPreferencesClick())
            {
                return;
            }

            AdvancedSettingsDialogBox dialog = new AdvancedSettingsDialogBox();
            dialog.Owner = ContainingWindow;
            dialog.ShowDialog();
        }

        private void OnImportBooksClick(object sender, RoutedEventArgs e)
        {
            if (!m_libraryPageMode.ShouldProcessOnImportBooksClick())
            {
                return;
            }

            ViewModel.AddBookCommand.Execute(null);
        }

        private void OnWebView0Click(object sender, RoutedEventArgs e)
        {
            if (!m_libraryPageMode.ShouldProcessOnWebView0Click())
            {
                return;
            }

            NavigationService.Navigate(new LibraryBrowserPage(0));
        }

        private void OnWebView1Click(object sender, RoutedEventArgs e)
        {
            if (!m_libraryPageMode.ShouldProcessOnWebView1Click())
            {
                return;
            }

            NavigationService.Navigate(new LibraryBrowserPage(1));
        }

        private void OnNowReadingBookClick(object sender, RoutedEventArgs e)
        {
            if (!m_libraryPageMode.ShouldProcessOnNowReadingBookClick() || (ViewModel.NowReadingItem == null))
            {
                return;
            }

            OpenBook(ViewModel.NowReadingItem);
        }

        /// <summary>
        /// Runs the about command, which the window handles.
        /// </summary>
        private void OnAboutClick(object sender, RoutedEventArgs e)
        {
            if (!m_libraryPageMode.ShouldProcessOnAboutClick())
            {
                return;
            }

            GeneralCommands.AboutCommand.Execute(null, this);
        }

        /// <summary>
        /// Keeps the item menu closed where the mode does not allow it.
        /// </summary>
        private void OnItemRightClick(object sender, ContextMenuEventArgs e)
        {
            if (!m_libraryPageMode.ShouldProcessOnItemRightClick())
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Clears any selection while the mode does not allow one.
        /// </summary>
        private void OnItemSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!m_libraryPageMode.IsItemListSelectable)
            {
                ((ListBox)sender).SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Deletes the item whose delete button (shown in delete mode) was clicked.
        /// </summary>
        private void OnDeleteItemClick(object sender, RoutedEventArgs e)
        {
            m_itemChosenForDeletion = ((FrameworkElement)sender).DataContext as DocumentListBoxItem;
            ViewModel.DeleteBookCommand.Execute(null);
            m_itemChosenForDeletion = null;
        }

        #endregion
    }
}
