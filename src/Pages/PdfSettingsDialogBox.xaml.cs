/*
 * PDF settings dialog that applies the night mode and zoom choices to the open document as soon as
 * the user makes them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Pages
{
    public partial class PdfSettingsDialogBox : SettingsDialogBox
    {
        public PdfSettingsDialogBox(DocumentSettings documentSettings, DocumentPage documentPage)
            : base(documentSettings, documentPage)
        {
            InitializeComponent();

            // Night mode is read from the user settings, which are shared across documents.
            NightModeCheckBox.IsChecked = UserSettings.Instance.NightModeSetting.Setting;

            if (documentSettings.CurrentZoomMode != null)
            {
                // The zoom mode enum value is used directly as the list index, so the list items
                // must be in the same order as the enum members.
                ZoomModesList.SelectedIndex = (int)documentSettings.CurrentZoomMode;
            }
        }

        private void OnNightModeClick(object sender, RoutedEventArgs e)
        {
            ChangeNightMode(NightModeCheckBox.IsChecked);
            // The setting is saved on every click, not when the dialog closes.
            UserSettings.Instance.Save();
        }

        private void OnZoomLevelSelected(object sender, SelectionChangedEventArgs e)
        {
            // This is the reverse of the constructor's cast: the selected index becomes a
            // ZoomModes value.
            m_documentSettings.SwitchZoomMode((Reader.ZoomModes)ZoomModesList.SelectedIndex);
        }

        protected override void ChangeNightMode(bool? nightModeOn)
        {
            base.ChangeNightMode(nightModeOn);

            // An indeterminate checkbox gives null, which leaves the scroll viewer background
            // unchanged.
            if (nightModeOn.HasValue)
            {
                m_documentPage.SetScrollViewerBackground(nightModeOn.Value ? Brushes.Black : Brushes.White);
            }
        }
    }
}
