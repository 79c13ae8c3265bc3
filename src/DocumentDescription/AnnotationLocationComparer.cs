/*
 * Orders annotations by where their start bookmarks fall in the document. Each bookmark is
 * resolved through the view model, and the native executor compares the two positions.
 */
using System.Collections.Generic;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Orders annotations by their start location in the document.
    /// </summary>
    public class AnnotationLocationComparer : IComparer<Annotation>
    {
        #region Constructor

        public AnnotationLocationComparer(ViewModelDoc viewModelDoc)
        {
            m_viewModelDoc = viewModelDoc;
        }

        #endregion

        #region IComparer Implementation

        public int Compare(Annotation x, Annotation y)
        {
            // Two Locations are created and disposed on every comparison; only Start is used,
            // never End.
            using (Location xLocation = m_viewModelDoc.GetLocationFromBookmark(x.Start))
            {
                using (Location yLocation = m_viewModelDoc.GetLocationFromBookmark(y.Start))
                {
                    return NativeCommandExecutor.Instance.CompareLocations(xLocation, yLocation);
                }
            }
        }

        #endregion

        #region Private members

        private readonly ViewModelDoc m_viewModelDoc;

        #endregion
    }
}
