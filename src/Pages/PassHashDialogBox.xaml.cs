using System.Windows;
using Fennovan.JalsaVel.Controls;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Asks for the name and password that unlock a book protected by a pass hash; the caller
    /// reads Username and Password when ShowDialog returns true.
    /// </summary>
    public partial class PassHashDialogBox : ReaderDialog
    {
        public string Username
        {
            get { return UsernameTextBox.Text; }
        }

        public string Password
        {
            get { return PasswordTextBox.Password; }
        }

        public PassHashDialogBox()
        {
            InitializeComponent();

            UsernameTextBox.Focus();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
