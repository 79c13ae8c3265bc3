using System;
using System.IO;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// A file given to the reader, from the file system or a download, that can be added to the
    /// library and then opened. The static CreateOriginalFile methods pick the kind of file.
    /// </summary>
    public abstract class OriginalFile
    {
        /// <summary>
        /// Every supported kind of original file; the first factory that matches is used.
        /// </summary>
        private static readonly OriginalFileFactory[] s_factories =
            {
                new DocumentOriginalFileFactory(),
                new AcsmOriginalFileFactory()
            };

        private readonly string m_filename;
        private readonly LibraryViewModel m_viewModel;
        private readonly bool m_isTemporaryFile;
        private readonly bool m_isInternalDownload;

        /// <summary>
        /// The full path of the file; for a download, where it is to be saved.
        /// </summary>
        public string Filename
        {
            get { return m_filename; }
        }

        /// <summary>
        /// A new FileInfo on each read, so a file downloaded after construction is seen.
        /// </summary>
        public FileInfo FileInfo
        {
            get { return new FileInfo(m_filename); }
        }

        /// <summary>
        /// True for a downloaded file kept in the temporary folder; it is removed once added.
        /// </summary>
        public bool IsTemporaryFile
        {
            get { return m_isTemporaryFile; }
        }

        /// <summary>
        /// True when the reader itself fetched or picked the file.
        /// </summary>
        public bool IsInternalDownload
        {
            get { return m_isInternalDownload; }
        }

        public LibraryViewModel ViewModel
        {
            get { return m_viewModel; }
        }

        protected OriginalFile(string filename, LibraryViewModel viewModel, bool isTemporaryFile, bool isInternalDownload)
        {
            m_filename = filename;
            m_viewModel = viewModel;
            m_isTemporaryFile = isTemporaryFile;
            m_isInternalDownload = isInternalDownload;
        }

        /// <summary>
        /// Adds the file to the library; false when nothing was added.
        /// </summary>
        public abstract bool AddOriginalFile();

        /// <summary>
        /// Opens the item that AddOriginalFile added; does nothing when there is none.
        /// </summary>
        public abstract void OpenOriginalFile();

        /// <summary>
        /// Opens the library item in the reading page.
        /// </summary>
        protected void OpenFile(LibraryItem libraryItem)
        {
            App.Instance.LibraryPage.OpenBook(libraryItem);
        }

        /// <summary>
        /// Chooses the kind of file by its extension. Returns null for an unsupported extension.
        /// </summary>
        public static OriginalFile CreateOriginalFile(string filename, LibraryViewModel viewModel, bool isTemporaryFile, bool isInternalDownload)
        {
            foreach (OriginalFileFactory factory in s_factories)
            {
                if (factory.MatchExtension(filename))
                {
                    return factory.CreateInstance(filename, viewModel, isTemporaryFile, isInternalDownload);
                }
            }

            return null;
        }

        /// <summary>
        /// Chooses the kind of file to download by the extension of the last segment of the
        /// address; the file is saved under that name in the temporary folder. Returns null when
        /// the address names no supported file.
        /// </summary>
        public static OriginalFile CreateOriginalFile(Uri uri, LibraryViewModel viewModel, bool isInternalDownload)
        {
            string name = Path.GetFileName(uri.LocalPath);
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            return CreateOriginalFile(Path.Combine(AppSettings.TemporaryPath, name), viewModel, true, isInternalDownload);
        }

        /// <summary>
        /// Chooses the kind of file to download by the content type the server reports; the
        /// matching extension is appended to the saved name. Returns null for an unsupported
        /// content type.
        /// </summary>
        public static OriginalFile CreateOriginalFile(Uri uri, string contentType, LibraryViewModel viewModel, bool isInternalDownload)
        {
            foreach (OriginalFileFactory factory in s_factories)
            {
                if (factory.MatchMimeType(contentType))
                {
                    // An address without a last segment gets a made-up name.
                    string name = Path.GetFileName(uri.LocalPath);
                    if (string.IsNullOrEmpty(name))
                    {
                        name = Guid.NewGuid().ToString("N");
                    }

                    string filename = factory.AddExtension(Path.Combine(AppSettings.TemporaryPath, name), contentType);
                    return factory.CreateInstance(filename, viewModel, true, isInternalDownload);
                }
            }

            return null;
        }
    }
}
