/*
 * Dialog that reads a page number typed by the user and moves the reader's view model to that
 * page. The dialog closes only when the page is accepted.
 */
using System.Windows;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// The pop-up dialog box with which the user can select the page\location to which to navigate in the current book.
    /// </summary>
    public partial class LocationDialogBox : ReaderDialog
    {
        private readonly ReaderViewModel m_viewModel;

        public LocationDialogBox(ReaderViewModel viewModel)
        {
            InitializeComponent();
            
            m_viewModel = viewModel;
            // Shows the book's total page count beside the input so the user knows the valid upper
            // bound.
            LastPageText.Text = m_viewModel.TotalPagesText;

            LocationTextBox.Focus();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // On failure the dialog stays open and focus returns to the box, which is empty by
            // then.
            if (TryGoToLocation())
            {
                Close();
            } 
            else
            {
                LocationTextBox.Focus();
            }
        }

        private bool TryGoToLocation()
        {
            if (string.IsNullOrEmpty(LocationTextBox.Text))
            {
                return false;
            }

            // The text is copied and the box cleared before validation, so any rejected entry is
            // wiped, whether it fails to parse or falls out of range.
            string pageText = LocationTextBox.Text;
            LocationTextBox.Clear();

            int page;

            // Non-numeric input such as "abc" fails here, as does anything beyond the int range.
            if (!int.TryParse(pageText, out page))
            {
                return false;
            }

            // The number is checked against the user-facing page range before navigating, so
            // out-of-range pages never reach GoToHumanReadablePage.
            if (!m_viewModel.IsPageWithinHumanReadableRange(page))
            {
                return false;
            }

            m_viewModel.GoToHumanReadablePage(page);

            return true;
        }
    }
}
