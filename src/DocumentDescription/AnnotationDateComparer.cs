using System;
using System.Collections.Generic;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Orders annotations by their creation date; annotations without a date come first.
    /// </summary>
    public class AnnotationDateComparer : IComparer<Annotation>
    {
        #region IComparer Implementation

        /// <summary>
        /// Neither argument may be null. Two annotations without dates compare as equal.
        /// </summary>
        public int Compare(Annotation x, Annotation y)
        {
            if (!x.Date.HasValue)
                return y.Date.HasValue ? -1 : 0;

            if (!y.Date.HasValue)
                return 1;

            return DateTime.Compare(x.Date.Value, y.Date.Value);
        }

        #endregion
    }
}
