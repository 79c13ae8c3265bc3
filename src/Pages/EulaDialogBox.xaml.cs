/*
 * Shows the license text loaded from an RTF file in the shared files folder and returns the user's
 * answer as DialogResult: true for Yes, false for No.
 */
using System.IO;
using System.Windows;

using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Interaction logic for EulaDialogBox.xaml
    /// </summary>
    public partial class EulaDialogBox : ReaderDialog
    {
        private const string c_eulaFilename = "eula.rtf";

        public EulaDialogBox()
        {
            InitializeComponent();
            string eulaFile = Path.Combine( AppSettings.ExtraCommonFilesFolder, c_eulaFilename );
            // SelectAll first makes the loaded RTF replace all of the box's content. FileMode.Open
            // throws if the file is missing.
            using( FileStream stream = new FileStream( eulaFile, FileMode.Open, FileAccess.Read ) )
            {
                EulaTextBox.SelectAll();
                EulaTextBox.Selection.Load( stream, DataFormats.Rtf );
            }
        }

        private void OnYesClick( object sender, RoutedEventArgs e )
        {
            DialogResult = true;
            Close();
        }

        private void OnNoClick( object sender, RoutedEventArgs e )
        {
            DialogResult = false;
            Close();
        }
    }
}
