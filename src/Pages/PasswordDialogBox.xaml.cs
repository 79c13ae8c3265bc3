using System.Windows;
using Fennovan.JalsaVel.Controls;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Asks for the password of a password-protected book; the caller reads Password when
    /// ShowDialog returns true.
    /// </summary>
    public partial class PasswordDialogBox : ReaderDialog
    {
        public string Password
        {
            get { return PasswordTextBox.Password; }
        }

        public PasswordDialogBox()
        {
            InitializeComponent();

            PasswordTextBox.Focus();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
