/*
 * Creates add-account dialogs for the authorization flow, owned by the window passed to the base
 * class.
 */
using System.Windows;
using System.Windows.Controls;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
	public class AddAccountDialogBoxFactory : AuthorizationDialogBoxFactory
    {
        public AddAccountDialogBoxFactory(Window ownerWindow) : base(ownerWindow)
        {
        }

        public override AuthorizationDialogBox CreateNewInstance()
        {
            // Each call builds a fresh dialog and sets its Owner before returning it.
            var dialog = new AddAccountDialogBox();
            dialog.Owner = OwnerWindow;
            return dialog;
        }
    }
}
