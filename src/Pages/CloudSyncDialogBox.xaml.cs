using System.Windows;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Pops up a dialog asking if the user wants to change their location to the received one from the Cloud.
    /// </summary>
    public partial class CloudSyncDialogBox : ReaderDialog
    {
        private readonly ReaderViewModel m_viewModel;
        private readonly string m_targetCfi;
        private readonly double m_targetPage;

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="pageResult">The remote user's location.</param>
        /// <param name="viewModel">The actual view model that will be moved if the user selects the Yes button.</param>
        public CloudSyncDialogBox(PageResultToken pageResult, ReaderViewModel viewModel)
        {
            InitializeComponent();

            m_viewModel = viewModel;
            // A CFI, when present, takes priority over the numeric server location.
            m_targetCfi = pageResult.Cfi;
            m_targetPage = pageResult.ServerLocation;
            MessageTextBlock.Text = string.Format(App.GetString("CloudSyncMessage"), pageResult.DeviceName);
        }

        // Event handlers ---------------------------------------------------------------------
        /// <summary>
        /// Handles the clicking of the yes button.
        /// </summary>
        /// <param name="sender">The button that was clicked.</param>
        /// <param name="e">Event arguments.</param>
        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            // Closed before navigating, so the move happens with the prompt gone.
            Close();
            // An empty CFI falls back to the page number from the server.
            if (!string.IsNullOrEmpty(m_targetCfi))
            {
                m_viewModel.GoToCfi(m_targetCfi, false);
            }
            else
            {
                m_viewModel.GoToPage(m_targetPage, false);
            }
        }

        /// <summary>
        /// Handles the clicking of the no button.
        /// </summary>
        /// <param name="sender">The button that was clicked.</param>
        /// <param name="e">Event arguments.</param>
        private void OnNoClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
