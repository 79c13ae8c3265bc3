/*
 * Update prompt that can open the update link or download the installer into the temp folder.
 * While the download runs, a modal progress dialog is shown. The completion handler closes that
 * dialog and then queues one follow-up on the dispatcher captured at construction. That follow-up
 * is a cancelled notice, an error notice, or a restart notice that runs the installer and shuts
 * the app down. The last server message timestamp is cleared on any path except success.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Threading;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Pages
{
    public partial class UpdateAvailableDialogBox : ReaderDialog
    {
        private readonly string m_updateUrl;
        private readonly Dispatcher m_dispatcher;
        private string m_installerPath;
        private DownloadProgressDialogBox m_downloadProgressDialogBox;

        public UpdateAvailableDialogBox(string message, string updateUrl)
        {
            InitializeComponent();

            m_updateUrl = updateUrl;
            // Captured so the completion handler can queue its messages through the dispatcher of
            // the thread that built the dialog.
            m_dispatcher = Dispatcher.CurrentDispatcher;

            MessageTextBlock.Text = message;
        }

        private void OnUpdateLinkClick(object sender, RoutedEventArgs e)
        {
            Close();
            // Hands the update URL to the shell instead of downloading it.
            Process.Start(m_updateUrl);
        }

        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            Close();

            // The last server message timestamp is cleared, so that the update message is
            // displayed again when the app is restarted.
            PersistentSettings.Instance.LastServerMessageTimestamp = null;

            WebClient webClient = new WebClient();
            Uri uriObject = new Uri(m_updateUrl);
            // Only the URI's local path is used, so a URI whose path ends in /files/setup.exe
            // gives setup.exe, with any query string dropped.
            string fileName = Path.GetFileName(uriObject.LocalPath);

            // A file with the same name in the temp folder becomes the download target.
            m_installerPath = Path.Combine(Path.GetTempPath(), fileName);

            webClient.DownloadFileCompleted += OnInstallerDownloadCompleted;

            m_downloadProgressDialogBox = new DownloadProgressDialogBox(
                webClient,
                "UpdateDownloadProgressTitle",
                "UpdateDownloadProgressMessage");

            m_downloadProgressDialogBox.Owner = App.Instance.MainWindow;

            // Both handlers are attached before the download starts, so no progress or completion
            // event is missed.
            webClient.DownloadProgressChanged += m_downloadProgressDialogBox.OnDonwloadProgress;
            // The download runs asynchronously. ShowDialog below then blocks until
            // OnInstallerDownloadCompleted closes the progress dialog.
            webClient.DownloadFileAsync(uriObject, m_installerPath);

            m_downloadProgressDialogBox.ShowDialog();
        }

        private void OnNoClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnInstallerDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Closing the progress dialog ends the ShowDialog call in OnYesClick.
            m_downloadProgressDialogBox.Close();
            m_downloadProgressDialogBox = null;

            // Cancellation is checked first. An error, or a download that left no file at
            // m_installerPath, counts as failure.
            if (e.Cancelled)
            {
                PersistentSettings.Instance.LastServerMessageTimestamp = null;
                m_dispatcher.BeginInvoke(new Action(DisplayDownloadCancelledMessage));
            }
            else if ((e.Error != null) || (!File.Exists(m_installerPath)))
            {
                PersistentSettings.Instance.LastServerMessageTimestamp = null;
                m_dispatcher.BeginInvoke(new Action(DisplayDownloadErrorMessage));
            }
            else
            {
                // This branch is reached only with no error and the installer present on disk.
                m_dispatcher.BeginInvoke(new Action(DisplayRestartAppMessage));
            }
        }

        private void DisplayDownloadErrorMessage()
        {
            App.DisplaySimpleMessage("UpdateDownloadFailedTitle", "UpdateDownloadFailedMessage");
        }

        private void DisplayDownloadCancelledMessage()
        {
            App.DisplaySimpleMessage("UpdateDownloadCancelledTitle", "UpdateDownloadCancelledMessage");
        }

        private void DisplayRestartAppMessage()
        {
            App.DisplaySimpleMessage("UpdateCloseAppTitle", "UpdateCloseAppMessage");
            // The installer is launched after the message and before the app shuts down.
            Process.Start(m_installerPath);
            App.Instance.Shutdown();
        }
    }
}
