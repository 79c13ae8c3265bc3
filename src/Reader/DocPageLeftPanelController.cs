/*
 * Typed wrapper over LeftPanelController with one slot per DocPageLeftPanel value; each enum value
 * is cast to int as its slot index, and a null item to activate passes through as null.
 */
using System;
using System.Windows.Controls;

using Fennovan.JalsaVel.Controls;

namespace Fennovan.JalsaVel.Reader
{
	public class DocPageLeftPanelController : LeftPanelController
	{
		public DocPageLeftPanelController() : base(Enum.GetValues(typeof(DocPageLeftPanel)).Length)
		{
		}

		public void AddLeftPanelItem(DocPageLeftPanel itemId, LeftPanelItem newItem)
		{
			base.AddLeftPanelItem((int) itemId, newItem);
		}

		public void ActivateItem(DocPageLeftPanel? itemToActivate)
		{
			int? itemIdToActivate = itemToActivate.HasValue ? (int?)itemToActivate.Value : null;

			base.ActivateItem(itemIdToActivate);
		}
	}
}
