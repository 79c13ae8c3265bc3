using System.Windows;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Holds the texts for the various confirmation dialogs.
    /// </summary>
    internal class ConfirmationDialogText
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public string Confirm { get; private set; }

        public ConfirmationDialogText(string titleResourceId, string messageResourceId, string confirmResourceId)
        {
            Title = App.GetString(titleResourceId);
            Message = App.GetString(messageResourceId);
            Confirm = App.GetString(confirmResourceId);
        }
    }

    /// <summary>
    /// Implements the logic in charge of asking for user input before proceeding.
    /// </summary>
    public partial class ConfirmationDialogBox
    {
        /// <summary>
        /// Non-localized dialog texts.
        /// </summary>
        private static readonly ConfirmationDialogText[] s_dialogTexts;

        /// <summary>
        /// Creates dialog texts statically.
        /// </summary>
        static ConfirmationDialogBox()
        {
            // Array order must match the ConfirmationDialogs enum values, which are cast straight
            // to indices: entry 0 is delete and entry 1 is return.
            s_dialogTexts = new[]
            {
                new ConfirmationDialogText("DeleteConfirmationTitle", "DeleteConfirmationMessage", "DeleteConfirmationDelete"), 
                new ConfirmationDialogText("ReturnConfirmationTitle", "ReturnConfirmationMessage", "ReturnConfirmationReturn"), 
            };
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="dialog">The type of message to display.</param>
        public ConfirmationDialogBox(ConfirmationDialogs dialog)
        {
            InitializeComponent();

            // An enum value without an entry here throws IndexOutOfRangeException.
            TitleTextBox.Text = s_dialogTexts[(int)dialog].Title;
            MessageTextBox.Text = s_dialogTexts[(int)dialog].Message;
            ConfirmButton.Content = s_dialogTexts[(int) dialog].Confirm;
        }

        /// <summary>
        /// Event handler for when the user clicks on the Confirm button.
        /// </summary>
        /// <param name="sender">The Confirm button.</param>
        /// <param name="e">Routed event arguments.</param>
        private void OnConfirmClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a dialog opened with ShowDialog, which then returns
            // true; any other close returns false.
            DialogResult = true;
        }
    }
}
