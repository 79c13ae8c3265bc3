using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.ViewModels
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// </summary>
    public class ViewModelDoc : ViewModelBase
    {
        /// <summary>
        /// The backing document reference for the ViewModel.
        /// </summary>
        private readonly Document m_doc = null;

        /// <summary>
        /// Gets the backing document reference for the ViewModel.
        /// </summary>
        protected Document Document { get { return m_doc; } }

        /// <summary>
        /// Initializes a new instance of the ViewModelDoc class.
        /// </summary>
        public ViewModelDoc(Document doc, ViewModelLocator locator)
            : this(doc, locator, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ViewModelDoc class.
        /// </summary>
        /// <param name="throwOnInvalidPropertyName">Passes an indication of whether or not
        ///     we should throw an exception if the PropertyName is invalid.</param>
        public ViewModelDoc(Document doc, ViewModelLocator locator, bool throwOnInvalidPropertyName)
            : base(locator, throwOnInvalidPropertyName)
        {
            // The document is kept as passed, with no null check, and is readonly, so every lookup
            // below uses the document given at construction; a null document only shows up once a
            // bookmark is looked up.
            m_doc = doc;
        }

        /// <summary>
        /// Gets the page number of a bookmark.
        /// </summary>
        public double GetPageNumberFromBookmark(string bookmark)
        {
            // The page number is returned as the document reports it, a double with no rounding
            // here; callers needing a whole page must convert it themselves.
            return m_doc.GetPageNumberFromBookmark(bookmark);
        }

        /// <summary>
        /// Gets the location of a bookmark.
        /// </summary>
        public Location GetLocationFromBookmark(string bookmark)
        {
            // How an unknown or empty bookmark is handled is left entirely to the document.
            return m_doc.GetLocationFromBookmark(bookmark);
        }
    }
}
