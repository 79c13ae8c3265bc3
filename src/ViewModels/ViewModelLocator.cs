/*
 * Lazily creates and caches one instance each of the reader, authorization and library view
 * models, passing itself to each of them. The locator owns a single Document, created in its
 * constructor, and only the reader view model receives it.
 */
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.ViewModels
{
    public class ViewModelLocator
    {

        private ReaderViewModel m_readerViewModel;

        public ReaderViewModel ReaderViewModel
        {
            get
            {
                if (null == m_readerViewModel)
                {
                    // m_doc is assigned in the constructor, so it is already set when this runs.
                    m_readerViewModel = new ReaderViewModel(m_doc, this);
                }
                return m_readerViewModel;
            }
        }


        private AuthorizationViewModel m_authorizationViewModel;

        public AuthorizationViewModel AuthorizationViewModel
        {
            get
            {
                if (null == m_authorizationViewModel)
                {
                    // Each view model is created on its first read, and every later read returns
                    // that same instance.
                    m_authorizationViewModel = new AuthorizationViewModel(this);
                }
                return m_authorizationViewModel;
            }
        }


        private LibraryViewModel m_libraryViewModel;

        public LibraryViewModel LibraryViewModel
        {
            get
            {
                if (null == m_libraryViewModel)
                {
                    m_libraryViewModel = new LibraryViewModel(this);
                }
                return m_libraryViewModel;
            }
        }

        private Document m_doc;

        public ViewModelLocator()
        {
            m_doc = new Document();
        }
    }
}
