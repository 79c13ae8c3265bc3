using System;
using System.Windows;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// Base window of the reader's dialogs. Each dialog tells the dialog service when it opens and
    /// when it closes, so the app knows while one is showing.
    /// </summary>
    public class ReaderDialog : Window
    {
        /// <summary>
        /// Raised once the window is shown; a dialog that is created but never shown is not
        /// counted.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            App.Instance.DialogService.NewDialogOpened();
        }

        protected override void OnClosed(EventArgs e)
        {
            App.Instance.DialogService.DialogClosed();
            base.OnClosed(e);
        }
    }
}
