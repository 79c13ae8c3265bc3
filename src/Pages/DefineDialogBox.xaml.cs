/*
 * Shows a window for one term: the localized title mask is filled with it, and once loaded the
 * embedded browser runs a web search for its definition.
 */
using System;
using System.Windows;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages {
    /// <summary>
    /// Interaction logic for DefineDialogBox.xaml
    /// </summary>
    public partial class DefineDialogBox : Window {
        private readonly string m_defineTerm;

        public DefineDialogBox(string defineTerm) {
            InitializeComponent();
            m_defineTerm = defineTerm;

            TitleTextBox.Text = string.Format(App.GetString("DefineDialogTitleMask"), m_defineTerm);
        }

        private void OnDefineDialogLoaded(object sender, RoutedEventArgs e) {
            // A null term becomes empty, and escaping keeps characters such as spaces or & from
            // breaking the query string.
            BrowserPanel.Navigate("http://www.google.com/search?btnG=Google+Search&q=define:" + Uri.EscapeDataString(m_defineTerm ?? string.Empty));
        }
    }
}
