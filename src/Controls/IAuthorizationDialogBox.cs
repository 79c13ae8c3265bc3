/*
 * Declares contracts for an authorization dialog and for tracking when dialogs open and close.
 */
namespace Fennovan.JalsaVel.Controls
{
    public interface IAuthorizationDialogBox
    {
        void DisplayNoInternetConnection();
        void CloseDialog();
    }

    public interface IDialogService
    {
        void NewDialogOpened();
        void DialogClosed();
    }
}
