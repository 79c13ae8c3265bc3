using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.SyncAndAnalytics;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Wrapper class for the native library.
    /// </summary>
    public class Library
    {
        #region IVariables

        /// <summary>
        /// The native library's reference.
        /// </summary>
        private readonly NativeCommandExecutor.LibraryLoaded m_libraryLoaded;
        /// <summary>
        /// The native library's reference.
        /// </summary>
        private readonly NativeCommandExecutor.ContentRecordAdded m_contentRecordAdded;
        /// <summary>
        /// The native library's reference.
        /// </summary>
        private readonly NativeCommandExecutor.ContentRecordChanged m_contentRecordChanged;
        /// <summary>
        /// The native library's reference.
        /// </summary>
        private readonly NativeCommandExecutor.ContentRecordRemoved m_contentRecordRemoved;
        /// <summary>
        /// The native library's reference.
        /// </summary>
        private readonly NativeCommandExecutor.ThumbnailChanged m_thumbnailChanged;
        /// <summary>
        /// The native library's reference.
        /// </summary>
        private readonly IntPtr m_library;
        /// <summary>
        /// The last book that was fulfilled.
        /// </summary>
        private LibraryItem m_lastFulfilledLibraryItem = null;

        /// <summary>
        /// How the book was acquired.
        /// </summary>
        private AcquisitionMethodType? m_acquistionMethodType = null;

        #endregion IVariables

        #region IProperties

        /// <summary>
        /// Get the last fulfilled library item.
        /// </summary>
        public LibraryItem LastFulfilledItem
        {
            // Null until a content record has been added or changed, and reset to null at the
            // start of every such callback.
            get { return m_lastFulfilledLibraryItem; }
        }

        #endregion IProperties

        #region IMethods

        /// <summary>
        /// Construct the library.
        /// </summary>
        public Library()
        {
            m_library = NativeCommandExecutor.Instance.CreateLibrary();

            // The delegates are kept in readonly fields so the garbage collector does not reclaim
            // them while native code still holds the callback pointers passed below.
            m_libraryLoaded = LibraryLoaded;
            m_contentRecordAdded = ContentRecordAdded;
            m_contentRecordChanged = ContentRecordChanged;
            m_contentRecordRemoved = ContentRecordRemoved;
            m_thumbnailChanged = ThumbnailChanged;

            // Registration must come after the fields are set, because native code may invoke the
            // callbacks from then on.
            NativeCommandExecutor.Instance.SetDelegateForLibrary(m_library, 
                m_libraryLoaded, m_contentRecordAdded, m_contentRecordChanged, m_contentRecordRemoved, m_thumbnailChanged);
        }

        /// <summary>
        /// Set the acquisition method type.
        /// </summary>
        /// <param name="acquistionMethodType">How the book was acquired.</param>
        public void SetAcquisitionMethodType(AcquisitionMethodType acquistionMethodType)
        {
            // Remains in effect for every later fulfilled book until ResetAcquisitionMethodType is
            // called.
            m_acquistionMethodType = acquistionMethodType;
        }

        /// <summary>
        /// Clear the acquisition method type.
        /// </summary>
        public void ResetAcquisitionMethodType()
        {
            m_acquistionMethodType = null;
        }

        /// <summary>
        /// Add the content of the given content record to our library.
        /// </summary>
        private void ShowNewContent(IntPtr contentRecord)
        {
            // Cleared first so that an early return below leaves LastFulfilledItem null instead of
            // pointing at an earlier book.
            m_lastFulfilledLibraryItem = null;

            // The native call fills at most the builder's capacity of 1024 characters; a longer
            // URL would not fit.
            StringBuilder name = new StringBuilder(1024);
            NativeCommandExecutor.Instance.GetContentUrl(contentRecord, name, name.Capacity);

            // We don't have to decode because the name we receive is already decoded.
            Uri uri = new Uri(name.ToString());

            FileInfo fileInfo = null;
            try
            {
                // A malformed path or a missing file is silently ignored; no item is added.
                fileInfo = new FileInfo(uri.LocalPath);

                if (!fileInfo.Exists)
                    return;
            }
            catch (Exception)
            {
                return;
            }

            ViewModelLocator locator = (ViewModelLocator)App.Instance.FindResource("viewModelLocator");

            // Books fulfilled while no acquisition method is set are recorded as added manually;
            // the original file is deleted after copying.
            m_lastFulfilledLibraryItem = locator.LibraryViewModel.AddNewBook(uri, fileInfo, 
                m_acquistionMethodType.HasValue ? m_acquistionMethodType.Value : AcquisitionMethodType.Manually, true);
        }

        /// <summary>
        /// This method is called when the library is loaded.
        /// </summary>
        /// <param name="library">The library reference.</param>
        private void LibraryLoaded(IntPtr library)
        {
        }

        /// <summary>
        /// This method is called when a content record is added.
        /// </summary>
        private void ContentRecordAdded(IntPtr contentRecord, IntPtr library)
        {
            ShowNewContent(contentRecord);
        }

        /// <summary>
        /// This method is called when a content record is changed.
        /// </summary>
        private void ContentRecordChanged(IntPtr contentRecord, IntPtr library)
        {
            // A changed record is treated as new content, so it is copied into the library again
            // like an added one.
            ShowNewContent(contentRecord);
        }

        /// <summary>
        /// This method is called when a content record is removed.
        /// </summary>
        /// <param name="contentRecord">This item's reference.</param>
        /// <param name="library">The library reference for this item.</param>
        private void ContentRecordRemoved(IntPtr contentRecord, IntPtr library)
        {
        }

        /// <summary>
        /// This method is called when a thumbnail is changed.
        /// </summary>
        private void ThumbnailChanged(IntPtr contentRecord, IntPtr library)
        {
        }

        #endregion IMethods
    }
}
