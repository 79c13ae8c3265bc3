/*
 * Post-download prompt whose ReadNow property tells the caller after closing whether the user
 * chose to read the book now.
 */
using System.Windows;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;
using Application = System.Windows.Application;

namespace Fennovan.JalsaVel.Pages
{
    public partial class OpenDownloadedBookDialogBox : ReaderDialog
    {
        public bool ReadNow { get; private set; }

        public OpenDownloadedBookDialogBox(string closeTextResourceId)
        {
            InitializeComponent();
            // The caller picks the dismiss button's caption by passing a string resource id.
            DownloadMoreButton.Content = App.GetString(closeTextResourceId);
            ReadNow = false;
        }

        private void OnDownloadMoreClick(object sender, RoutedEventArgs e)
        {
            // Closing here leaves ReadNow false.
            Close();
        }

        private void OnReadNowClick(object sender, RoutedEventArgs e)
        {
            ReadNow = true;
            Close();
        }
    }
}
