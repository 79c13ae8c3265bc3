/*
 * Counts open dialogs: each open adds one, each close subtracts one, and any count above zero
 * means dialogs are active.
 */
using Fennovan.JalsaVel.Controls;

namespace Fennovan.JalsaVel.Reader
{
	public class DialogService : IDialogService
	{
		private int m_numActiveDialogs;

		public void NewDialogOpened()
		{
			m_numActiveDialogs++;
		}

		public void DialogClosed()
		{
			m_numActiveDialogs--;
		}

		public bool AreThereActiveDialogs()
		{
			return m_numActiveDialogs > 0;
		}
	}
}
