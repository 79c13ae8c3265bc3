/*
 * Small adapters that give settings panels one IsVisible switch through ISettingTab. A regular tab
 * maps the flag onto a single panel. The authorization tab shows either its authorize or its
 * deauthorize panel, depending on whether the activator reports activation at the moment the flag
 * is set to true. CloudServerChoice pairs a server string with the radio button that represents
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages
{
    public class RegularSettingTab : ISettingTab
    {
        private readonly StackPanel m_settingTab;

        public bool IsVisible
        {
            get { return m_settingTab.Visibility == Visibility.Visible; }
            // Hidden keeps the panel's layout space, whereas the authorization tab uses Collapsed.
            set { m_settingTab.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        public RegularSettingTab(StackPanel settingTab)
        {
            m_settingTab = settingTab;
        }
    }

    public class AuthorizationSettingTab : ISettingTab
    {
        private readonly StackPanel m_authorizeSettingTab;
        private readonly StackPanel m_deauthorizeSettingTab;

        public bool IsVisible
        {
            // Reports visible when either of the two panels is shown.
            get { return (m_authorizeSettingTab.Visibility == Visibility.Visible) || (m_deauthorizeSettingTab.Visibility == Visibility.Visible); }
            set
            {
                if (!value)
                {
                    m_authorizeSettingTab.Visibility = Visibility.Collapsed;
                    m_deauthorizeSettingTab.Visibility = Visibility.Collapsed;
                    return;
                }

                // Activation is read each time the flag is set to true, so setting it again after
                // activating or deactivating switches the panel shown.
                if (App.Instance.Activator.IsActivated())
                {
                    m_deauthorizeSettingTab.Visibility = Visibility.Visible;
                    m_authorizeSettingTab.Visibility = Visibility.Collapsed;
                }
                else
                {
                    m_authorizeSettingTab.Visibility = Visibility.Visible;
                    m_deauthorizeSettingTab.Visibility = Visibility.Collapsed;
                }
            }
        }

        public AuthorizationSettingTab(StackPanel authorizeSettingTab, StackPanel deauthorizeSettingTab)
        {
            m_authorizeSettingTab = authorizeSettingTab;
            m_deauthorizeSettingTab = deauthorizeSettingTab;
        }
    }

    public class CloudServerChoice
    {
        private readonly string m_server;
        private readonly RadioButton m_radioButton;

        public string Server { get { return m_server; } }

        public CloudServerChoice(string server, RadioButton radioButton)
        {
            m_server = server;
            m_radioButton = radioButton;
        }

        public void SetChecked()
        {
            // WPF clears the other radio buttons in the same group when this one becomes checked.
            m_radioButton.IsChecked = true;
        }
    }
}
