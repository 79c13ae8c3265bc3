/*
 * Maps the LibPageLeftPanel enum onto the integer-indexed left panel controller: there is one slot
 * per enum member, and enum values are cast straight to item indices and back. Clicking the panel
 * that is already active runs its second-click handler, when one is set, instead of activating it
 * again.
 */
namespace Fennovan.JalsaVel.Reader
{
    using System;
    using Fennovan.JalsaVel.Controls;

    public class LibPageLeftPanelController : LeftPanelController
    {
        /// <summary>
        /// Adding a member to the enum adds a slot.
        /// </summary>
        public LibPageLeftPanelController()
            : base(Enum.GetValues(typeof(LibPageLeftPanel)).Length)
        {
        }

        public LibPageLeftPanel? CurrentPanel
        {
            get
            {
                if (this.CurrentActiveItemIndex == null)
                {
                    return null;
                }

                return (LibPageLeftPanel)this.CurrentActiveItemIndex.Value;
            }
        }

        public void AddLeftPanelItem(LibPageLeftPanel itemId, LibPageLeftPanelItem newItem)
        {
            base.AddLeftPanelItem((int)itemId, newItem);
        }

        public void ActivateItem(LibPageLeftPanel? itemToActivate)
        {
            int? itemIndexToActivate = itemToActivate == null ? (int?)null : (int)itemToActivate.GetValueOrDefault();

            if (itemToActivate != null && this.CurrentPanel != null && itemToActivate.Value == this.CurrentPanel.Value)
            {
                LibPageLeftPanelItem item = this.CurrentLeftPanelItem as LibPageLeftPanelItem;
                // Without a handler, a repeat click falls through to the normal base activation
                // below.
                if (item.OnSecondClick != null)
                {
                    item.OnSecondClick();
                    return;
                }
            }

            base.ActivateItem(itemIndexToActivate);
        }
    }
}
