using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Text;
using System.Linq;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Microsoft.Win32;
using System.Windows.Controls;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fennovan.JalsaVel.ViewModels
{
    /// <summary>
    /// View model to support the library visual design.
    /// </summary>
    public class LibraryViewModel : ViewModelBase
    {
        #region IConstants

        /// <summary>
        /// The suffix used when we must choose a different file name to save a renamed input file as.
        /// </summary>
        private const string c_repeatedNameSuffix = "_c";

        #endregion IConstants

        #region IVariables

        /// <summary>
        /// The command to add a book.
        /// </summary>
        private readonly ICommand m_addBookCommand;
        /// <summary>
        /// The command to delete a book.
        /// </summary>
        private readonly ICommand m_deleteBookCommand;
        /// <summary>
        /// The command to display information about a book.
        /// </summary>
        private readonly ICommand m_showItemInfoCommand;
        /// <summary>
        /// The command to open an ACSM file and fulfill/download the corresponding ePub or PDF.
        /// </summary>
        private readonly ICommand m_openAcsmFileCommand;

        /// <summary>
        /// The comparer we use for library items.
        /// </summary>
        private readonly LibraryItemComparer m_documentLibraryItemComparer;

        /// <summary>
        /// The page we are rendering the library on.
        /// </summary>
        private readonly ILibraryPage m_libraryPage;

        /// <summary>
        /// The collection of document library items.
        /// </summary>
        private List<LibraryItem> m_items = new List<LibraryItem>();
        
        /// <summary>
        /// The current now reading item.
        /// </summary>
        private DocumentLibraryItem m_nowReadingItem = null;

        /// <summary>
        /// Whether we are currently in delete mode.
        /// </summary>
        private bool m_deleteModeOn = false;

        #endregion IVariables

        #region IProperties

        /// <summary>
        /// The command to add a book.
        /// </summary>
        public ICommand AddBookCommand
        {
            get { return m_addBookCommand; }
        }

        /// <summary>
        /// The command to delete a book.
        /// </summary>
        public ICommand DeleteBookCommand
        {
            get { return m_deleteBookCommand; }
        }

        /// <summary>
        /// The command to display information about a book.
        /// </summary>
        public ICommand ShowItemInfoCommand
        {
            get { return m_showItemInfoCommand; }
        }

        /// <summary>
        /// The command to open an ACSM file and fulfill/download the corresponding ePub or PDF.
        /// </summary>
        public ICommand OpenAcsmFileCommand
        {
            get { return m_openAcsmFileCommand; }
        }

        /// <summary>
        /// Local list of provided titles provides source for data binding in View.
        /// </summary>
        public string[] Items
        {
            get
            {
                // Returns a new array on every read, in the current sort order of the items.
                return m_items.Select(i => i.Name).ToArray();
            }
        }
        
        /// <summary>
        /// Whether there is a now reading item to show.
        /// </summary>
        public bool IsThereNowReadingItem
        {
            get
            {
                return (NowReadingItem != null);
            }
        }

        /// <summary>
        /// The current now reading item.
        /// </summary>
        public DocumentLibraryItem NowReadingItem
        {
            get { return m_nowReadingItem; }
            set 
            {
                m_nowReadingItem = value; 
                // Keeps the page's "no book being read" textbox in step with whether an item is
                // set.
                m_libraryPage.ResetNoNowReadingBookTextbox(m_nowReadingItem == null);
            }
        }
        
        /// <summary>
        /// Get the cover image.
        /// </summary>
        public ImageSource NowReadingImage
        {
            get
            {
                if (NowReadingItem == null)
                    return null;

                return NowReadingItem.CoverImage;
            }
        }

        /// <summary>
        /// Get the document title.
        /// </summary>
        public string NowReadingTitle
        {
            get
            {
                if (NowReadingItem == null)
                    return string.Empty;

                return NowReadingItem.Name;
            }
        }

        /// <summary>
        /// Get the document author.
        /// </summary>
        public string NowReadingAuthor
        {
            get
            {
                if (NowReadingItem == null)
                    return string.Empty;

                return NowReadingItem.ContentRecord.Metadata.Author;
            }
        }

        /// <summary>
        /// The last page number that was read for this book.
        /// </summary>
        private long LastPageNumber
        {
            get
            {
                // A book never opened has no LastRead, and then counts as page 0.
                if ((NowReadingItem == null) || (NowReadingItem.ContentRecord == null) || (NowReadingItem.ContentRecord.LastRead == null))
                    return 0;

                long lastPageNumber;
                // The page number is stored as text, so it must parse as a long; anything else is
                // treated as corrupt data.
                if (!long.TryParse(NowReadingItem.ContentRecord.LastRead.LastPageNumber, out lastPageNumber))
                    throw new System.IO.InvalidDataException("Somehow we saved a last page number that cannot be parsed as a number.");

                // The stored page is zero-based; adding 1 gives the one-based page shown, e.g.
                // stored "9" displays as page 10.
                return lastPageNumber + 1;
            }
        }

        /// <summary>
        /// Get the document progress.
        /// </summary>
        public string NowReadingPercentage
        {
            get
            {
                if ((NowReadingItem == null) || (NowReadingItem.ContentRecord == null) || (NowReadingItem.ContentRecord.LastRead == null))
                    return string.Empty;

                // Truncated, not rounded: page 10 of 30 gives 33. A PageCount of zero produces an
                // infinite or NaN double before the cast.
                long percentageNumber = (long)(((double)LastPageNumber / (double)NowReadingItem.ContentRecord.PrivateData.PageCount) * 100.0);

                return string.Format(Fennovan.JalsaVel.Reader.App.GetString("PercentageMask"), percentageNumber);
            }
        }

        /// <summary>
        /// Get the position in the book.
        /// </summary>
        public string NowReadingBookPosition
        {
            get
            {
                if ((NowReadingItem == null) || (NowReadingItem.ContentRecord == null) || (NowReadingItem.ContentRecord.LastRead == null))
                    return string.Empty;

                return string.Format(Fennovan.JalsaVel.Reader.App.GetString("NowReadingPositionMask"), LastPageNumber.ToString(), NowReadingItem.ContentRecord.PrivateData.PageCount.ToString());
            }
        }

        /// <summary>
        /// A string for the number of items in the library.
        /// </summary>
        public string NumberOfItems
        {
            get
            {
                // A single item uses its own wording instead of the numeric mask.
                if (m_items.Count == 1)
                    return Fennovan.JalsaVel.Reader.App.GetString("SingleItemMask");
                else
                    return string.Format(Fennovan.JalsaVel.Reader.App.GetString("NumberOfItemsMask"), m_items.Count);
            }
        }

        /// <summary>
        /// Collection of list box wrappers for the document library items.
        /// </summary>
        public DocumentListBoxItem[] Thumbnails
        {
            get
            {
                // List box wrappers are rebuilt on every read so they reflect the current delete
                // mode.
                return m_items.Select(i => i.CreateListBoxItem(m_deleteModeOn)).ToArray();
            }
        }

        /// <summary>
        /// Whether the device is activated.
        /// </summary>
        public bool DeviceIsActivated
        {
            get
            {
                return App.Instance.Activator.IsActivated();
            }
        }

        /// <summary>
        /// The label to use for the "Authorize" menu option.
        /// </summary>
        public string AuthorizeMenuOptionLabel
        {
            get
            {
                if (!App.Instance.Activator.IsActivated())
                    return Fennovan.JalsaVel.Reader.App.GetString("ActivateMenuOption");
                else
                    return Fennovan.JalsaVel.Reader.App.GetString("DeactivateMenuOption");
            }
        }

        #endregion IProperties

        #region IMethods

        /// <summary>
        /// Create a new library ViewModel.
        /// </summary>
        public LibraryViewModel(ViewModelLocator locator)
            : base(locator)
        {
            m_documentLibraryItemComparer = new LibraryItemComparer();
            m_libraryPage = App.Instance.LibraryPage;
            // The activator keeps a reference back to this view model.
            App.Instance.Activator.LibraryViewModel = this;

            // Register the commands.
            m_addBookCommand = new RelayCommand(PerformAddBookCommand, () => 
            {
                return true;
            });
            m_deleteBookCommand = new RelayCommand(PerformDeleteBookCommand, () =>
            {
                // Delete and item info are enabled only while the page has a selected item.
                return (m_libraryPage.GetSelectedItem() != null);
            });
            m_showItemInfoCommand = new RelayCommand(PerformShowItemInfoCommand, () =>
            {
                return (m_libraryPage.GetSelectedItem() != null);
            });
            m_openAcsmFileCommand = new RelayCommand(PerformOpenAcsmFileCommand, () =>
            {
                return true;
            });
        }

        /// <summary>
        /// Retrieve the item at the given index in our collection.
        /// </summary>
        /// <param name="index">The integral index of the library item we want.</param>
        /// <returns>The library item at the given index.</returns>
        public LibraryItem GetLibraryItem(int index)
        {
            if ((index < 0) || (index >= m_items.Count))
                return null;

            return m_items[index];
        }

        /// <summary>
        /// Update our information.
        /// </summary>
        public void RefreshItems()
        {
            // Rebuilds the collection entirely from the record files on disk.
            m_items.Clear();

            // Reset the now reading textbox.
            m_libraryPage.ResetNoNowReadingBookTextbox(true);

            // Create the document library items.
            foreach (string fileName in Directory.GetFiles(AppSettings.ContentRecordsPath, "*" + ContentRecord.Extension))
            {
                try
                {
                    // Strips the record extension so the path names the document itself.
                    string filePath = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));

                    // Have we already loaded the now reading item?
                    if ((Path.GetFileName(filePath) == Path.GetFileName(PersistentSettings.Instance.LastDocumentName)) && (NowReadingItem != null))
                    {
                        m_items.Add(NowReadingItem);
                        m_libraryPage.ResetNoNowReadingBookTextbox(false);
                    }
                    else
                    {
                        DocumentLibraryItem libraryItem = new DocumentLibraryItem(filePath);
                        m_items.Add(libraryItem);

                        // The now reading book is matched by file name only, ignoring its folder.
                        if (Path.GetFileName(filePath) == Path.GetFileName(PersistentSettings.Instance.LastDocumentName))
                            NowReadingItem = libraryItem;
                    }
                }
                catch (Exception) { }
            }

            // Create the unloaded document library items.
            foreach (string fileName in Directory.GetFiles(AppSettings.ExtraRecordsPath, "*" + UnloadedDocumentLibraryItem.Extension))
            {
                try
                {
                    string filePath = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));

                    UnloadedDocumentLibraryItem libraryItem = new UnloadedDocumentLibraryItem(filePath);
                    // Unloaded items are created from the extra records folder and are turned into
                    // documents only when requested.
                    m_items.Add(libraryItem);
                }
                catch (Exception) { }
            }

            // Sorted after both folders are read so the two kinds of item are interleaved by the
            // current order.
            m_items.Sort(m_documentLibraryItemComparer);

            // Notify the ViewModel.
            OnPropertyChanged("Items");
            OnPropertyChanged("NumberOfItems");
            OnPropertyChanged("Thumbnails");
        }

        /// <summary>
        /// Update our Now Reading data.
        /// </summary>
        public void RefreshNowReadingData()
        {
            OnPropertyChanged("IsThereNowReadingItem");
            OnPropertyChanged("NowReadingImage");
            OnPropertyChanged("NowReadingTitle");
            OnPropertyChanged("NowReadingAuthor");
            OnPropertyChanged("NowReadingPercentage");
            OnPropertyChanged("NowReadingBookPosition");
        }

        /// <summary>
        /// Perform the add book command.
        /// </summary>
        public void PerformAddBookCommand()
        {
            // The page may veto the command, and the dialog service is told a modal dialog is open
            // while it shows.
            if (!m_libraryPage.ShouldProcessAddBookCommand())
                return;

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = Fennovan.JalsaVel.Reader.App.GetString("OpenFileDialogFilter");
            dialog.Multiselect = true;

            App.Instance.DialogService.NewDialogOpened();
            bool? result = dialog.ShowDialog();
            App.Instance.DialogService.DialogClosed();

            // A null result, from a dialog closed without choice, is treated as cancel.
            if (!result.HasValue || !result.Value)
                return;

            foreach (string fileName in dialog.FileNames)
            {
                OriginalFile originalFile = OriginalFile.CreateOriginalFile(fileName, this, false, true);
                if (originalFile is DocumentOriginalFile)
                    originalFile.AddOriginalFile();
                else
                {
                    // The "not a document" message is shown only when a single file was picked; in
                    // a multi-selection, non-documents are skipped silently.
                    if (dialog.FileNames.Length == 1)
                        App.DisplaySimpleMessage("NotDocumentFileTitle", "NotDocumentFileMessage");
                }
            }
        }

        /// <summary>
        /// Perform the delete book command.
        /// </summary>
        public void PerformDeleteBookCommand()
        {
            if (!m_libraryPage.ShouldProcessDeleteBookCommand())
                return;

            DocumentListBoxItem listBoxItem = m_libraryPage.GetSelectedItem();
            if (listBoxItem == null)
                return;

            ConfirmationDialogBox dialog = new ConfirmationDialogBox(ConfirmationDialogs.Delete);
            dialog.Owner = m_libraryPage.ContainingWindow;
            // Deletes only on an explicit OK; closing the dialog counts as no.
            bool? result = dialog.ShowDialog();
            if (result.HasValue && result.Value)
                DeleteBook(listBoxItem.LibraryItem);
        }

        /// <summary>
        /// Perform the show item info command.
        /// </summary>
        public void PerformShowItemInfoCommand()
        {
            if (!m_libraryPage.ShouldProcessShowItemInfoCommand())
                return;

            DocumentListBoxItem listBoxItem = m_libraryPage.GetSelectedItem();
            if (listBoxItem == null)
                return;

            ItemInfoDialogBox dialog = new ItemInfoDialogBox(listBoxItem.LibraryItem, m_libraryPage, this);
            dialog.Owner = m_libraryPage.ContainingWindow;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Perform the open ACSM file command.
        /// </summary>
        public void PerformOpenAcsmFileCommand()
        {
            if (!m_libraryPage.ShouldProcessOpenAscmFileCommand())
                return;

            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = Fennovan.JalsaVel.Reader.App.GetString("OpenAscmFileDialogFilter");

            // Unlike the add-book dialog, this one is not reported to the dialog service.
            bool? result = dialog.ShowDialog();
            if (!result.HasValue || !result.Value)
                return;

            OriginalFile originalFile = OriginalFile.CreateOriginalFile(dialog.FileName, this, false, true);
            if (originalFile is AcsmOriginalFile)
                originalFile.AddOriginalFile();
            else
                App.DisplaySimpleMessage("NotAcsmFileTitle", "NotAcsmFileMessage");
        }
        
        /// <summary>
        /// Add a new book to our collection.
        /// </summary>
        /// <param name="fileInfo">The information about the file to add.</param>
        public LibraryItem AddNewBook(FileInfo fileInfo, AcquisitionMethodType acquisitionMethodType, bool deleteOriginalFile)
        {
            // Builds a file URI with an empty host from the absolute path.
            UriBuilder uriBuilder = new UriBuilder();
            uriBuilder.Scheme = Uri.UriSchemeFile;
            uriBuilder.Host = string.Empty;
            uriBuilder.Path = fileInfo.FullName;
            
            return AddNewBook(uriBuilder.Uri, fileInfo, acquisitionMethodType, deleteOriginalFile);
        }

        /// <summary>
        /// Add a new book to our collection.
        /// </summary>
        /// <param name="originalUri">The uri of the original file.</param>
        /// <param name="fileInfo">The information about the file to add.</param>
        public LibraryItem AddNewBook(Uri originalUri, FileInfo fileInfo, AcquisitionMethodType acquisitionMethodType, bool deleteOriginalFile)
        {
            Uri copiedUri = null;

            try
            {
                // A copy failure shows an error and adds nothing; the original file is deleted
                // only after a successful copy.
                copiedUri = CopyDocumentToDocumentFolder(originalUri, deleteOriginalFile);
            }
            catch(Exception)
            {
                // Something went wrong copying this item. Let the user know.
                ErrorHandler.Instance.ShowAppErrorMessage(ErrorCode.FailureToCopyDocumentToLibrary);
                return null;
            }

            LibraryItem libraryItem = LibraryItem.CreateNewInstance(copiedUri, fileInfo, acquisitionMethodType);
            AddBookToCollection(libraryItem, acquisitionMethodType);

            return libraryItem;
        }

        /// <summary>
        /// Add the given library item to our collection.
        /// </summary>
        /// <param name="newLibraryItem">The new library item to add to our collection.</param>
        private void AddBookToCollection(LibraryItem newLibraryItem, AcquisitionMethodType acquisitionMethodType)
        {
            m_items.Add(newLibraryItem);
            // Sorting on every add keeps the list in the comparer's order without a full refresh.
            m_items.Sort(m_documentLibraryItemComparer);
            newLibraryItem.Save();

            // Log this acquisition.
            DocumentLibraryItem documentLibraryItem = newLibraryItem as DocumentLibraryItem;
            // Only loaded documents are logged as acquisitions; unloaded items are not.
            if (documentLibraryItem != null)
            {
                AcquisitionAnalyticsEvent analyticsEvent = new AcquisitionAnalyticsEvent(acquisitionMethodType, documentLibraryItem);
                AnalyticsEngine.Instance.AddAnalyticsEvent(analyticsEvent);
            }

            // Notify the ViewModel.
            OnPropertyChanged("Items");
            OnPropertyChanged("NumberOfItems");
            OnPropertyChanged("Thumbnails");
        }

        /// <summary>
        /// Delete this book from our library.
        /// </summary>
        /// <param name="item">The item to delete.</param>
        public void DeleteBook(LibraryItem item)
        {
            // If this is the now reading item, close and unload it.
            if (NowReadingItem == item)
            {
                // The now reading panel and reader are torn down first so the book is no longer in
                // use when its file is deleted at the end.
                m_libraryPage.CloseNowReadingPanel();
                NowReadingItem = null;
                RefreshNowReadingData();
                // Cleared so the next refresh does not pick the deleted book as the now reading
                // item.
                PersistentSettings.Instance.LastDocumentName = string.Empty;
                Locator.ReaderViewModel.UnloadBook();
            }

            // De-reference the library item.
            m_items.Remove(item);
            
            // Notify the ViewModel.
            OnPropertyChanged("Items");
            OnPropertyChanged("NumberOfItems");
            OnPropertyChanged("Thumbnails");

            // Delete the file.
            item.Delete();
        }

        /// <summary>
        /// Switch the order we are sorting our items.
        /// </summary>
        /// <param name="newOrder">The new order we want to use.</param>
        /// <param name="updateOrderComboBox">Whether we should update the order combobox.</param>
        public void SwitchOrder(DocumentLibraryOrder newOrder, bool updateOrderComboBox)
        {
            // The previous order is kept so the page can update between the two orders.
            DocumentLibraryOrder previousOrder = m_documentLibraryItemComparer.Order;

            m_documentLibraryItemComparer.Order = newOrder;
            m_items.Sort(m_documentLibraryItemComparer);

            // Notify the ViewModel.
            OnPropertyChanged("Items");
            OnPropertyChanged("Thumbnails");

            m_libraryPage.UpdateBookOrder(previousOrder, newOrder, updateOrderComboBox);
        }

        /// <summary>
        /// Enter delete mode.
        /// </summary>
        public void EnterDeleteMode()
        {
            m_deleteModeOn = true;

            // Notify the ViewModel.
            OnPropertyChanged("Items");
            OnPropertyChanged("Thumbnails");
        }

        /// <summary>
        /// Exit delete mode.
        /// </summary>
        public void ExitDeleteMode()
        {
            m_deleteModeOn = false;

            // Notify the ViewModel.
            OnPropertyChanged("Items");
            OnPropertyChanged("Thumbnails");
        }

        /// <summary>
        /// Copy the given document to the document folder.
        /// </summary>
        /// <param name="uri">The uri of the file to copy.</param>
        /// <param name="deleteOriginalFile">Whether the original file should be deleted after copying.</param>
        private Uri CopyDocumentToDocumentFolder(Uri uri, bool deleteOriginalFile)
        {
            // The copy keeps the source file name, placed in the library documents folder.
            string fileName = Path.Combine(AppSettings.DocumentsPath, Path.GetFileName(uri.LocalPath));

            string extension;
            string partialFileName;

            // Check for preexisting files, avoid overwriting and prefix accordingly.
            while (File.Exists(fileName))
            {
                // Each clash adds another suffix: with "a.epub" and "a_c.epub" already present,
                // the copy becomes "a_c_c.epub".
                partialFileName = Path.GetFileNameWithoutExtension(fileName);
                extension = Path.GetExtension(fileName);

                // If file exists, append '_c' to avoid overwriting existing document.
                fileName = Path.Combine(AppSettings.DocumentsPath, partialFileName + c_repeatedNameSuffix + extension);
            }

            // File.Copy does not overwrite; the loop above ensures the target name is not yet
            // taken.
            File.Copy(uri.LocalPath, fileName);

            if (deleteOriginalFile)
            {
                // The original file may be locked by another application; in that case it is left in place.
                try
                {
                    File.Delete(uri.LocalPath);
                }
                catch (Exception) { }
            }

            UriBuilder uriBuilder = new UriBuilder();
            uriBuilder.Scheme = Uri.UriSchemeFile;
            uriBuilder.Host = string.Empty;
            uriBuilder.Path = fileName;

            return uriBuilder.Uri;
        }

        /// <summary>
        /// Determine whether an item in our library (the same name and last write time) that references the same file is already present.
        /// </summary>
        /// <param name="fileInfo">The information about the file to check.</param>
        /// <returns>The identical item if one is present; null otherwise.</returns>
        public LibraryItem IsIdenticalOriginalFilePresent(FileInfo fileInfo)
        {
            // Counted as identical only when both the full path and the UTC last write time match;
            // items without a stored timestamp never match.
            return m_items.FirstOrDefault(i => ((i.OriginalFilename == fileInfo.FullName) && (i.OriginalTimestamp != null) &&
                (i.OriginalTimestamp.Value == fileInfo.LastWriteTimeUtc)));
        }

        /// <summary>
        /// Get the Document Library Item portion of the given libraryItem.
        /// </summary>
        /// <param name="libraryItem">The library item we want to convert to a document library item.</param>
        /// <returns>A valid pointer to a document library item.</returns>
        public DocumentLibraryItem GetDocumentLibraryItem(LibraryItem libraryItem)
        {
            // Loaded items are returned as they are; unloaded ones are loaded now and replace
            // themselves in the collection.
            if (libraryItem is DocumentLibraryItem)
                return libraryItem as DocumentLibraryItem;
            else if (libraryItem is UnloadedDocumentLibraryItem)
            {
                UnloadedDocumentLibraryItem unloadedLibraryItem = libraryItem as UnloadedDocumentLibraryItem;

                Uri uri = unloadedLibraryItem.CreateUri();
                DocumentTypeCharacteristics typeCharacteristics = unloadedLibraryItem.TypeCharacteristics;

                Fennovan.JalsaVel.Interop.DocumentLoader loader = new Fennovan.JalsaVel.Interop.DocumentLoader(uri.ToString(), typeCharacteristics.GetMimeType(), false);
                IntPtr documentHandle = loader.Load();
                // A document that fails to load returns null and stays as an unloaded item.
                if (documentHandle == IntPtr.Zero)
                    return null;

                DocumentLibraryItem libraryItemValue = null;
                try
                {
                    libraryItemValue = new DocumentLibraryItem(documentHandle, uri, unloadedLibraryItem.CreateFileInfo(), 
                        typeCharacteristics, loader.Password);
                }
                catch (Exception) 
                {
                    // This library item must not contain a valid document, ignore it from here on.
                    // It will be ignored with each subsequent execution of the application.
                    Fennovan.JalsaVel.Interop.NativeCommandExecutor.Instance.DisposeDocument(documentHandle);
                    return null;
                }

                // Replace the existing library item with this document library item.
                m_items.Remove(unloadedLibraryItem);
                // Replacing the item saves the new record and logs an acquisition under the
                // unloaded item's original method.
                AddBookToCollection(libraryItemValue, unloadedLibraryItem.AcquisitionMethod);

                // Delete the unloaded library item and its corresponding content record.
                unloadedLibraryItem.DetachFile();
                // Detached first so deleting the unloaded record does not also delete the document
                // file now owned by the new item.
                unloadedLibraryItem.Delete();

                // We are now finished with this handle.
                Fennovan.JalsaVel.Interop.NativeCommandExecutor.Instance.DisposeDocument(documentHandle);

                return libraryItemValue;
            }

            // Only the two known subclasses are handled; any other LibraryItem type throws.
            throw new System.IO.InvalidDataException("We found an unknown subclass of LibraryItem.");
        }

        /// <summary>
        /// Update whether the menu indicates activating or deactivating.
        /// </summary>
        public void UpdateAuthorizationIndicators()
        {
            OnPropertyChanged("AuthorizeMenuOptionLabel");
        }

        #endregion IMethods
    }
}
