using System;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// View model containing a user ID.
    /// </summary>
    public class AccountItem
    {
        public String Text { get; private set; }
        public String UserId { get; private set; }

        /// <summary>
        /// Text is the display string the list binds through DisplayMemberPath; UserId is what the
        /// dialog returns.
        /// </summary>
        public AccountItem(ActivationInfo activationInfo)
        {
            Text = String.Format(App.GetString("ChangeDefaultAccountMask"),
                activationInfo.Username,
                activationInfo.Authority);
            UserId = activationInfo.UserId;
        }
    }

    /// <summary>
    /// Class controlling the dialog box allowing the user to change the default account of the application.
    /// </summary>
    public partial class ChangeDefaultAccountDialogBox : ReaderDialog
    {
        /// <summary>
        /// Returns the user ID of the account that the user wants to make the default one.
        /// </summary>
        public String DefaultUserId { get; private set; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ChangeDefaultAccountDialogBox()
        {
            InitializeComponent();
            var accounts = App.Instance.Activator.GetActivationInfos();
            // Throws when there is only one account or none, as the settings dialog shows the
            // button only for more than one.
            if (accounts.Length < 2)
            {
                throw new InvalidOperationException("You shouldn't call the ChangeDefaultAccount dialog box if you have only one (or less) user account.");
            }

            // Add each ID to the list.
            foreach (var account in accounts)
            {
                AccountList.Items.Add(new AccountItem(account));
            }

            AccountList.SelectedIndex = 0;
            // Empty until OK, so callers can tell a dismissed dialog from a choice.
            DefaultUserId = String.Empty;
        }

        private void OnOkClick(object sender, System.Windows.RoutedEventArgs e)
        {
            var item = AccountList.SelectedItem as AccountItem;
            // The first account is preselected, but the result falls back to empty if the
            // selection was cleared.
            DefaultUserId = item != null ? item.UserId : String.Empty;
            Close();
        }
    }
}
