using System.Windows;
using Fennovan.JalsaVel.Controls;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Implements the logic for the App Message dialog box.
    /// </summary>
    public partial class AppMessageDialogBox
    {
        /// <summary>
        /// Free-form constructor.
        /// </summary>
        /// <param name="title">Localize title.</param>
        /// <param name="message">Localized message.</param>
        public AppMessageDialogBox(string title, string message)
        {
            InitializeComponent();

            // Both strings are shown as given, so the caller must localize them.
            MessageTitle.Text = title;
            MessageTextBlock.Text = message;
        }

        /// <summary>
        /// Event handler for when the user clicks the OK button.
        /// </summary>
        /// <param name="sender">The OK button.</param>
        /// <param name="e">Routed event arguments.</param>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
