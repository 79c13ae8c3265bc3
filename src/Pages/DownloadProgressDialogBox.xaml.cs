/*
 * Shows progress for a WebClient download: the caller subscribes OnDonwloadProgress to the
 * client's progress event so the bar follows the percentage, and Cancel stops the download and
 * closes the dialog.
 */
using System.Net;
using System.Windows;

using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages
{
	/// <summary>
	/// Interaction logic for DownloadProgressDialogBox.xaml
	/// </summary>
	public partial class DownloadProgressDialogBox : ReaderDialog
	{
        private readonly WebClient m_webClient;

        public DownloadProgressDialogBox( WebClient webClient, string progressTitleResourceId, string progressMessageResourceId )
        {
            InitializeComponent();

            m_webClient = webClient;
            ProgressTitle.Text = App.GetString( progressTitleResourceId );
            ProgressMessage.Text = App.GetString( progressMessageResourceId );
        }

        /// <summary>
        /// Copies the raw ProgressPercentage into the bar unchanged, so the bar's range must match
        /// that percentage scale.
        /// </summary>
        public void OnDonwloadProgress( object sender, DownloadProgressChangedEventArgs e )
        {
            DownloadProgressBar.Value = e.ProgressPercentage;
        }

        private void OnCancelClick( object sender, RoutedEventArgs e )
        {
            // CancelAsync only requests cancellation; the client finishes cancelling
            // asynchronously, possibly after the dialog has closed.
            m_webClient.CancelAsync();
            Close();
        }
	}
}
