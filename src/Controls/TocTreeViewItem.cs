/*
 * Builds a WPF tree node for one table-of-contents entry, with the entry's title as the header and
 * one nested node per child entry, built recursively.
 */
using System.Windows.Controls;
using Fennovan.JalsaVel.Reader;


namespace Fennovan.JalsaVel.Controls
{
    public class TocTreeViewItem : TreeViewItem
    {
        private readonly TOCItem m_tocItem;


        public TocTreeViewItem(TOCItem tocItem) 
        {
            m_tocItem = tocItem;
            this.Header = tocItem.Title;
            // Leaf entries may carry a null child list, and such entries get no child nodes.
            if (null != tocItem.TocItems)
            {
                tocItem.TocItems.ForEach(t => this.Items.Add(new TocTreeViewItem(t)));
            }
        }


        public TOCItem TocItem
        {
            get { return m_tocItem; }
        }
    }
}
