using System.Diagnostics;
using System.Windows;

using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Has a clickable hyperlink that goes to a webpage.
    /// </summary>
    public partial class HyperlinkMessageDialogBox : ReaderDialog
    {
        private readonly string m_url;

        public HyperlinkMessageDialogBox(string titleResourceId, string messageResourceId, string hyperlinkTextResourceId, string tooltipResourceId, string urlResourceId)
        {
            InitializeComponent();

            MessageTitle.Text = App.GetString(titleResourceId);
            MessageTextBlock.Text = App.GetString(messageResourceId);
            string hyperlinkText = App.GetString(hyperlinkTextResourceId);
            string url = App.GetString(urlResourceId);

            // If the text or the URL weren't available, just display a message without the hyperlink.
            if (string.IsNullOrEmpty(hyperlinkText) || string.IsNullOrEmpty(url))
            {
                HyperlinkTextBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                HyperlinkRun.Text = hyperlinkText;
                // The tooltip resource is read only when a link is shown, and it may be empty.
                HyperlinkToolTip.Text = App.GetString(tooltipResourceId);
                m_url = url;
            }
        }

        /// <summary>
        /// Close the dialog box.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Routed event args</param>
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Navigate the default browser to the webpage and close the dialog box.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Routed event args</param>
        private void OnHyperlinkClick(object sender, RoutedEventArgs e)
        {
            // The dialog closes before the browser starts, so it is already gone while the
            // external process launches.
            Close();
            // m_url is set only when the link is shown. This check guards a click arriving while
            // the link is collapsed.
            if (!string.IsNullOrEmpty(m_url))
            {
                // Process.Start opens the URL with the shell's default handler, normally the
                // user's browser.
                Process.Start(m_url);
            }
        }
    }
}
