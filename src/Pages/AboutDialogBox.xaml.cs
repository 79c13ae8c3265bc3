/*
 * An about dialog whose content depends on string resources. It hides the powered-by text when the
 * suppress resource equals "true", and hides the support mail line while the email resource still
 * holds the placeholder. The mail and link handlers hand a URI to Process.Start so the system's
 * default handler opens it.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages
{
    public partial class AboutDialogBox : ReaderDialog
    {
        private const string c_placeholderEmail = "[placeholder]";
		private const string c_suppressFennovanPoweredValue = "true";

        public AboutDialogBox()
        {
            InitializeComponent();

			string suppressFennovanPowered = App.GetString("AboutSuppressFennovanPowered");
			if (!string.IsNullOrEmpty(suppressFennovanPowered) && suppressFennovanPowered == c_suppressFennovanPoweredValue)
			{
				FennovanPoweredTextBox.Visibility = Visibility.Collapsed;
			}
			// The support address is hidden until the resource is replaced with a real address.
			if (App.GetString("AboutEmailAddress") == c_placeholderEmail)
			{
				SupportMailTextBox.Visibility = Visibility.Collapsed;
			}
        }

        private void OnEmailClick(object sender, RoutedEventArgs e)
        {
            // Prefixing the address with "mailto:" makes the shell open the default mail client.
            Process.Start("mailto:" + App.GetString("AboutEmailAddress"));
        }

        private void OnLinkClick(object sender, RoutedEventArgs e)
        {
            Process.Start(App.GetString("AboutLinkAddress"));
        }
    }
}
