using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// A class to control the Settings dialog box.
    /// </summary>
    public partial class AdvancedSettingsDialogBox : ReaderDialog
    {
        // CONSTANTS
        // The index of the server set as main.
        private const int c_defaultServerIndex = 0;

        // FIELDS
        // The tabs on the settings dialog box.
        private readonly ISettingTab[] m_tabs;
        // The currently visible tab.
        private int m_currentlyActiveTab;
        // The last toggled radio button.
        private int m_currentlyCheckedServer;
        // The array of servers being used by this client.
        private CloudServerChoice[] m_servers;
        // Whether a different server was selected on the list.
        private bool m_serverSelected;

        /// <summary>
        /// Open a new Settings dialog box.
        /// </summary>
        public AdvancedSettingsDialogBox()
        {
            InitializeComponent();

            var tabs = new List<ISettingTab>();

            // Add the Authorization tab ------------------------------------------
            TabList.Items.Add(App.GetString("AuthorizationTab"));
            // The authorization wrapper owns both panels, AuthorizationTab and DeauthorizationTab,
            // and decides which of them to show.
            tabs.Add(new AuthorizationSettingTab(AuthorizationTab,
                DeauthorizationTab));

            // Add the Sync tab ---------------------------------------------------
            // NOTE: the sync tab should be hidden, but the control instances exist because we're needing it.
            var suppressSyncTab = App.GetString("SuppressSyncTab");
            // Any value other than the exact string "true" keeps the Sync tab, including a missing
            // resource.
            if (string.IsNullOrEmpty(suppressSyncTab) || suppressSyncTab != "true" )
            {
                TabList.Items.Add(App.GetString("SyncTab"));
                tabs.Add(new RegularSettingTab(SyncTab));
            }

            // Setup the Updates tab
            if (!String.IsNullOrEmpty(App.GetString("MessageServerUrl")))
            {
                TabList.Items.Add(App.GetString("UpdateTab"));
                tabs.Add(new RegularSettingTab(UpdatesTab));
            }

            // Setup the Sync debugging tab: one cloud server per radio button, the saved one checked
            m_servers = new[] { MainSyncServerRadioButton, TestSyncServerRadioButton, TimSyncServerRadioButton }
                .Select((radioButton, index) => new CloudServerChoice(AppSettings.GetCloudServer(index), radioButton)).ToArray();
            m_servers[PersistentSettings.Instance.AnalyticsServerIndex ?? c_defaultServerIndex].SetChecked();
            m_serverSelected = false;
            TabList.Items.Add(App.GetString("SyncDebuggingTab"));
            tabs.Add(new RegularSettingTab(SyncDebuggingTab));

            // List positions match ListBox item positions: each tab wrapper is added right after
            // its list entry, so a selected index maps straight into this array.
            m_tabs = tabs.ToArray();

            // Activate the first tab and make it visible.
            m_currentlyActiveTab = 0;
            // Tab visibility is driven by the ISettingTab wrappers, not the ListBox, so the first
            // wrapper is shown here and the list selection is synced to the same index.
            m_tabs[m_currentlyActiveTab].IsVisible = true;
            TabList.SelectedIndex = m_currentlyActiveTab;
        }

        // METHODS
        /// <summary>
        /// Updates the currently loaded user ID list.
        /// </summary>
        private void RefreshUserIdsList()
        {
            IdsList.Items.Clear();
            var activationInfos = App.Instance.Activator.GetActivationInfos();
            // With no accounts the list stays empty and the change-default button is hidden below.
            if (activationInfos.Length > 0)
            {
                // Add the bold, primary user ID.
                var textBlock = new TextBlock();
                // The first activation info is treated as the primary account and is the only
                // entry drawn in bold.
                textBlock.Inlines.Add(new Bold(new Run(" " + string.Format(
                    App.GetString("AddAccountUsernameMask"),
                    activationInfos[0].Username,
                    activationInfos[0].Authority))));
                IdsList.Items.Add(textBlock);

                // Add the rest of the user IDs (if any).
                for (var i = 1; i < activationInfos.Length; i++)
                {
                    IdsList.Items.Add(
                        " "
                        + string.Format(
                            App.GetString(
                                "AddAccountUsernameMask"),
                            activationInfos[i].Username,
                            activationInfos[i].Authority));
                }
            }

            // Changing the default only makes sense with at least two accounts to choose between.
            ChangeDefaultButton.Visibility = activationInfos.Length > 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Event handler for when the dialog has loaded.
        /// </summary>
        /// <param name="sender">The dialog</param>
        /// <param name="e">Routed event arguments.</param>
        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            // Loads the stored setting first; RefreshSyncCheckBoxVisibility then clears and
            // disables it if the device is not activated.
            PageSyncCheckBox.IsChecked = PersistentSettings.Instance.SyncEnabled;

            // Update the synchronization adobe ID,
            SyncAdobeIdTextBlock.Text = App.Instance.Activator.GetFirstUsername();
            // Refresh the User ID list in the authorization tab.
            RefreshUserIdsList();
            // Make sure the sync checkbox's visibility is updated.
            RefreshSyncCheckBoxVisibility();
        }

        /// <summary>
        /// Event handler for when the dialog should switch to a different tab.
        /// </summary>
        /// <param name="sender">The list box.</param>
        /// <param name="e">Selection changed event arguments.</param>
        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 while the ListBox has no selection, which would index out of the
            // tab array.
            if (TabList.SelectedIndex < 0)
            {
                // Nothing to do here.
                return;
            }

            // Deactivate the active tab.
            m_tabs[m_currentlyActiveTab].IsVisible = false;

            // Activate the new tab.
            m_currentlyActiveTab = TabList.SelectedIndex;
            m_tabs[m_currentlyActiveTab].IsVisible = true;
        }

        /// <summary>
        /// Event handler for when the user has clicked the Change User Id buttons.
        /// </summary>
        /// <param name="sender">The change user id button.</param>
        /// <param name="e">Routed event arguments.</param>
        private void OnChangeDefaultClick(object sender, RoutedEventArgs e)
        {
            var dialogBox = new ChangeDefaultAccountDialogBox { Owner = this };
            dialogBox.ShowDialog();
            // An empty DefaultUserId means the dialog was closed without OK, so nothing changes.
            if (!String.IsNullOrEmpty(dialogBox.DefaultUserId) &&
                PersistentSettings.Instance.PrimaryUserId != dialogBox.DefaultUserId)
            {
                App.Instance.Activator.ChangePrimaryAccount(dialogBox.DefaultUserId);
                RefreshUserIdsList();

                // Make sure that on the next sync cycle, we'll login with the correct ID.
                CloudService.Instance.ResetDefaultAccount();
            }
        }

        /// <summary>
        /// Event handler for when the user clicks on the Deauthorize Device button.
        /// </summary>
        /// <param name="sender">The Deauthorize Device button.</param>
        /// <param name="e">Routed event arguments.</param>
        private void OnDeauthorizeClick(object sender, RoutedEventArgs e)
        {
            // The token is cleared together with deactivation so the next sync does not reuse
            // credentials from the removed account.
            App.Instance.Activator.Deactivate();
            CloudService.Instance.AccessTokenKeeper.ResetToken();

            // Make sure the authorization tab is refreshed.
            m_tabs[m_currentlyActiveTab].IsVisible = true;
            
            // Make sure the sync checkbox's visibility is updated.
            RefreshSyncCheckBoxVisibility();
        }

        /// <summary>
        /// Event handler for when the user clicks on the Authorize Device button.
        /// </summary>
        /// <param name="sender">The Authorize Device button.</param>
        /// <param name="e">Routed event arguments.</param>
        private void OnAuthorizeClick(object sender, RoutedEventArgs e)
        {
            var simpleAuthorizationFactory = new SimpleAuthorizationDialogBoxFactory(false, false, this);
            var controller = new AuthorizationDialogController(simpleAuthorizationFactory, null);
            controller.DisplayDialog();

            // None of the refresh steps run when the user cancels authorization.
            if (!controller.ActivationCancelled)
            {
                // Update the synchronization adobe ID,
                SyncAdobeIdTextBlock.Text = App.Instance.Activator.GetFirstUsername();
                // Refresh the User ID list in the authorization tab.
                RefreshUserIdsList();
                // Make sure the authorization tab gets refreshed.
                m_tabs[m_currentlyActiveTab].IsVisible = true;
                // Make sure the sync checkbox's visibility is updated.
                RefreshSyncCheckBoxVisibility();

                // Sync is switched on by default right after a successful activation; it is saved
                // only when Save is clicked.
                if (App.Instance.Activator.IsActivated())
                {
                    PageSyncCheckBox.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Event handler for when the user clicks on the Save button.
        /// </summary>
        /// <param name="sender">The save button.</param>
        /// <param name="e">Routed event arguments.</param>
        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            // Close this dialog first or else it might throw an exception if the sync has finished before we're
            // closing this.
            Close();

            // If the server changed, the token is invalid, so reset it.
            if (m_serverSelected)
            {
                // The server index is saved only when a radio button was checked during this
                // dialog session.
                PersistentSettings.Instance.AnalyticsServerIndex = m_currentlyCheckedServer;
                m_serverSelected = false;

                // The cloud service is reset after the new index is stored, so it picks up the new
                // server.
                CloudService.Instance.ResetCloudServer();
            }

            // Save the rest of the options down ----------------------------------------------
            // Sync Options
            if (PageSyncCheckBox.IsEnabled)
            {
                // The old value is kept so the login check runs only on a false-to-true change,
                // not on every save.
                var previousSyncSetting = PersistentSettings.Instance.SyncEnabled;
                PersistentSettings.Instance.SyncEnabled =
                    PageSyncCheckBox.IsChecked.HasValue && PageSyncCheckBox.IsChecked.Value;

                // Check the login if sync has just been enabled.
                if (!previousSyncSetting && PersistentSettings.Instance.SyncEnabled)
                {
                    CloudService.Instance.CheckAnalyticsLogin();
                }
            }
        }

        /// <summary>
        /// Event handler for when the main server radio button is checked/unchecked.
        /// </summary>
        /// <param name="sender">The main server radio button.</param>
        /// <param name="e">Checked/unchecked event arguments.</param>
        private void OnMainServerRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            SwitchCheckedCloudServer(c_defaultServerIndex);
        }

        /// <summary>
        /// Event handler for when the test server radio button is checked/unchecked.
        /// </summary>
        /// <param name="sender">The test server radio button.</param>
        /// <param name="e">Checked/unchecked event arguments.</param>
        private void OnTestServerRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            SwitchCheckedCloudServer(1);
        }

        /// <summary>
        /// Event handler for when the third server radio button is checked/unchecked.
        /// </summary>
        /// <param name="sender">The third server radio button.</param>
        /// <param name="e">Checked/unchecked event arguments.</param>
        private void OnTimServerRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            SwitchCheckedCloudServer(2);
        }

        /// <summary>
        /// Switches the selected server if the current checked one was changed.
        /// </summary>
        /// <param name="newIndex">The new index.</param>
        private void SwitchCheckedCloudServer(int newIndex)
        {
            // Indices 0, 1 and 2 match the main, test and third radio buttons.
            m_currentlyCheckedServer = newIndex;
            // m_servers must already hold an entry at this index when a radio button is checked.
            SyncServerTextBox.Text = m_servers[m_currentlyCheckedServer].Server;
            m_serverSelected = true;
        }

        /// <summary>
        /// Event handler for when the user has clicked on the Upload Logs button.
        /// </summary>
        /// <param name="sender">The upload metrics button.</param>
        /// <param name="e">Routed event arguments.</param>
        private void OnUploadMetricsClick(object sender, RoutedEventArgs e)
        {
            // This will add an analytics event and upload it to the web server.
            AnalyticsEngine.Instance.SyncAddAnalyticsEvent(new AnalyticsDataContainer(), true);
        }

        /// <summary>
        /// Event handler for when the user has clicked on the View metrics button.
        /// </summary>
        /// <param name="sender">The view metrics button.</param>
        /// <param name="e">Routed event arguments.</param>
        private void OnViewMeticsClick(object sender, RoutedEventArgs e)
        {
            // The metrics URL needs the token's user id, HMAC and expiry, so nothing opens without
            // a token.
            if (CloudService.Instance.AccessTokenKeeper.Token == null)
            {
                return;
            }
            var viewMeticsUrl = String.Format(
                App.GetString("ViewMetricsUrlMask"),
                CloudService.Instance.ServerDomain,
                CloudService.Instance.AccessTokenKeeper.Token.UserId,
                System.Web.HttpUtility.UrlEncode(CloudService.Instance.AccessTokenKeeper.Token.Hmac),
                CloudService.Instance.AccessTokenKeeper.Token.Expiration);
            // Process.Start with a URL opens it in the default browser.
            System.Diagnostics.Process.Start(viewMeticsUrl);
        }

        /// <summary>
        /// Event handler for when the user clicks on the Check for Updates button.
        /// </summary>
        /// <param name="sender">The check for updates button.</param>
        /// <param name="e">Routed event arguments.</param>
        private void OnCheckForUpdatesClick(object sender, RoutedEventArgs e)
        {
            App.Instance.LibraryPage.MessageCenter.CheckMessages(true);
        }

        /// <summary>
        /// Makes sure that the visibility of the sync checkbox, the user id box, and any additional textboxes are
        /// correct.
        /// </summary>
        private void RefreshSyncCheckBoxVisibility()
        {
            if (App.Instance.Activator.IsActivated())
            {
                DeactivatedSyncTextBox.Visibility = Visibility.Collapsed;
                AdobeIdLabelPanel.Visibility = Visibility.Visible;
                PageSyncCheckBox.IsEnabled = true;
            }
            else
            {
                AdobeIdLabelPanel.Visibility = Visibility.Collapsed;
                DeactivatedSyncTextBox.Visibility = Visibility.Visible;
                // Unchecked and then disabled, so OnSaveClick skips the sync setting while the
                // device is not activated.
                PageSyncCheckBox.IsChecked = false;
                PageSyncCheckBox.IsEnabled = false;
            }
        }
    }
}
