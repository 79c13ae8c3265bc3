namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Keeps a fixed number of left panel slots and shows at most one panel at a time.
    /// </summary>
    public class LeftPanelController
    {
        private readonly LeftPanelItem[] m_leftPanelItems;
        private int? m_currentActiveItemIndex;

        /// <summary>
        /// The slot of the panel now shown, or null when none is.
        /// </summary>
        public int? CurrentActiveItemIndex
        {
            get { return m_currentActiveItemIndex; }
        }

        public LeftPanelItem CurrentLeftPanelItem
        {
            get
            {
                return m_currentActiveItemIndex.HasValue
                           ? m_leftPanelItems[m_currentActiveItemIndex.Value]
                           : null;
            }
        }

        public LeftPanelController(int numberOfItems)
        {
            m_leftPanelItems = new LeftPanelItem[numberOfItems];
        }

        /// <summary>
        /// Puts the item in its slot, hidden until it is activated.
        /// </summary>
        public void AddLeftPanelItem(int itemIndex, LeftPanelItem newItem)
        {
            m_leftPanelItems[itemIndex] = newItem;
            newItem.Deactivate();
        }

        /// <summary>
        /// Hides the panel now shown and shows the one in the given slot; null leaves every panel
        /// hidden. Activating the panel already shown keeps it shown.
        /// </summary>
        public void ActivateItem(int? itemIndex)
        {
            LeftPanelItem currentItem = CurrentLeftPanelItem;
            if (currentItem != null)
            {
                currentItem.Deactivate();
            }

            m_currentActiveItemIndex = itemIndex;

            currentItem = CurrentLeftPanelItem;
            if (currentItem != null)
            {
                currentItem.Activate();
            }
        }
    }
}
