using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    ///     Base class for the document type specific characteristics.
    /// </summary>
    public abstract class DocumentTypeCharacteristics
    {
        #region Fields

        /// <summary>
        /// Holds one shared instance per supported type, so GetInstance hands the same object to
        /// every caller and Reset must clear anything left from the previous document.
        /// </summary>
        private static List<DocumentTypeCharacteristics> s_characteristics;
        private readonly string m_mimeType;

        #endregion

        #region Abstract members

        /// <summary>
        ///     The document extension that this instance represents.
        /// </summary>
        protected abstract string Extension { get; }

        /// <summary>
        ///     This is the default mime type that is used when one could not be found in the Windows registry
        ///     for the document type that this instance represents.
        /// </summary>
        protected abstract string FallbackMimeType { get; }

        /// <summary>
        ///     The user-readable name that is associated with the document that this instance represents.
        /// </summary>
        public abstract string TypeName { get; }

        /// <summary>
        ///     The file format reported to analytics.
        /// </summary>
        public abstract AnalyticsFileFormat AnalyticsFileFormat { get; }

        /// <summary>
        ///     Clears any data that may have been accumulated for a particular document.
        /// </summary>
        public abstract void Reset();

        /// <summary>
        ///     Sets up the user interface controls in the main window.
        /// </summary>
        public abstract void SetMainWindowControls(IDocumentPage mainWindow);

        /// <summary>
        ///     Creates and displays the image for the loaded document.
        /// </summary>
        public abstract void CreateImage(ReaderViewModel viewModel, IDocumentPage mainWindow, ZoomManager zoomManager);

        /// <summary>
        ///     Causes the image for the loaded document to be resized.
        /// </summary>
        public abstract void ResizeImage(ReaderViewModel viewModel, IDocumentPage mainWindow, ZoomManager zoomManager);

        /// <summary>
        ///     Creates the settings object for the loaded document.
        /// </summary>
        public abstract DocumentSettings CreateSettingsObject(ReaderViewModel readerViewModel, IDocumentPage documentPage);

        /// <summary>
        ///     Process a mouse wheel event to the main window.
        /// </summary>
        public abstract void ProcessMouseWheel(ReaderViewModel readerViewModel, IDocumentPage documentPage, MouseWheelEventArgs e);

        /// <summary>
        ///     Creates a DocumentCover based on the native document.
        /// </summary>
        public abstract DocumentCover CreateDocumentCover(IntPtr document, Uri uri);

        /// <summary>
        ///     Creates a DocumentCover based on the filename.
        /// </summary>
        public abstract DocumentCover CreateDocumentCover(string filename);

        /// <summary>
        ///     Creates a settings-specific zoom manager based on the previous one.
        /// </summary>
        public abstract ZoomManager CreateZoomManager(ZoomManager previousZoomManager, Document document, IDocumentPage documentPage);

        /// <summary>
        ///     Updates the page position.
        /// </summary>
        public abstract void UpdatePagePosition(IDocumentPage documentPage);

        /// <summary>
        ///     Processes a cursor key.
        /// </summary>
        public abstract bool ProcessCursorKey(Key key, ReaderViewModel viewModel, IDocumentPage documentPage);

        /// <summary>
        ///     Applies the font size setting to the document.
        /// </summary>
        public abstract void ApplyFontSizeSetting(Document doc);

        /// <summary>
        ///     Processes a press of a scroll button.
        /// </summary>
        public abstract void ProcessScrollButtonPress(ReaderViewModel readerViewModel, IDocumentPage documentPage, bool isScrollDown);

        #endregion

        /// <summary>
        ///     Registers the supported document types.
        /// </summary>
        static DocumentTypeCharacteristics()
        {
            // Registration order sets lookup order in GetInstance; the first entry whose Extension
            // matches wins, so two entries with one extension would hide the second.
            s_characteristics = new List<DocumentTypeCharacteristics>();
            s_characteristics.Add(new EPubCharacteristics());
            s_characteristics.Add(new PdfCharacteristics());
        }

        /// <summary>
        ///     Reads the mime type for the document type from the Windows registry.
        /// </summary>
        protected DocumentTypeCharacteristics()
        {
            // Extension is read from the derived class inside the base constructor, so overrides
            // must return a constant and never depend on fields set in the derived constructor.
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(Extension))
            {
                // A missing registry key or missing "Content Type" value both fall through to
                // FallbackMimeType, so m_mimeType is never null as long as the fallback is not.
                object contentType = key != null ? key.GetValue("Content Type") : null;
                m_mimeType = contentType != null ? contentType.ToString() : FallbackMimeType;
            }
        }

        /// <summary>
        ///     Gets the characteristics for the document type of the file.
        /// </summary>
        /// <param name="filename">
        ///     The path of the document.
        /// </param>
        /// <returns>
        ///     The reset characteristics instance for the document's extension.
        /// </returns>
        public static DocumentTypeCharacteristics GetInstance(string filename)
        {
            // Lower-casing lets "Book.EPUB" match ".epub", so every Extension override must be
            // written in lower case. A null filename makes Path.GetExtension return null and this
            // call throw.
            string extension = Path.GetExtension(filename).ToLower();

            foreach (DocumentTypeCharacteristics characteristics in s_characteristics)
            {
                if (extension == characteristics.Extension)
                {
                    // The shared instance is reset before it is returned, so per-document state
                    // from the last opened book never leaks into the new one.
                    characteristics.Reset();
                    return characteristics;
                }
            }

            // Unknown extensions, including a file with no extension at all (extension ""), end
            // here rather than returning null.
            throw new InvalidFileTypeException(string.Format("A document with the extension '{0}' is not currently supported.", extension));
        }

        /// <summary>
        ///     True if zooming is allowed for the document type.
        /// </summary>
        public virtual bool IsZoomAllowed
        {
            get
            {
                // Zooming is off unless a derived type overrides this.
                return false;
            }
        }

        /// <summary>
        ///     Gets the mime type of the document type.
        /// </summary>
        public string GetMimeType()
        {
            // Fixed at construction; later registry changes are not seen until the process
            // restarts.
            return m_mimeType;
        }

        /// <summary>
        ///     Updates scroll bar visibility.
        /// </summary>
        public virtual void UpdateScrollBarVisibility(IDocumentPage documentPage)
        {
        }

        /// <summary>
        ///     Updates the rendering of the page.
        /// </summary>
        public virtual void UpdatePageRender(ReaderViewModel viewModel, ZoomManager zoomManager)
        {
        }
    }
}
