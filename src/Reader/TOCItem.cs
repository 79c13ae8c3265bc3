/*
 * Holds one table-of-contents entry: a title, a Location to jump to, a page position and an
 * optional list of child entries. Together these entries form the tree that TocTreeViewItem
 * renders.
 */
using System.Collections.Generic;
using Fennovan.JalsaVel.Interop;


namespace Fennovan.JalsaVel.Reader
{
    public class TOCItem
        {
            private readonly string m_title;
            private readonly Location m_location;
            private readonly double m_pagePosition;
            private readonly List<TOCItem> m_tocItems;


            public TOCItem(string title, Location location, double pagePosition, List<TOCItem> tocItems)
            {
                m_title = title;
                m_location = location;
                m_pagePosition = pagePosition;
                // The list reference is stored as given, so changes the caller makes to it later
                // show here; null means the entry has no children.
                m_tocItems = tocItems;
            }


            public string Title
            {
                get { return m_title; }
            }

            public Location Location
            {
                get { return m_location; }
            }

            public double PagePosition
            {
                get { return m_pagePosition; }
            }

            public List<TOCItem> TocItems
            {
                get { return m_tocItems; }
            }
        }
}
