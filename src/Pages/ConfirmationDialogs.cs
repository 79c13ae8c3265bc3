/*
 * Two kinds of confirmation dialog, one for deleting and one for returning.
 */
namespace Fennovan.JalsaVel.Pages
{
    public enum ConfirmationDialogs
    {
        Delete,
        Return
    }
}
