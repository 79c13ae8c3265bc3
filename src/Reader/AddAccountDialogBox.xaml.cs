/*
 * A dialog for adding another account. It lists existing activations, or hides that list and
 * shrinks the window when there are none. It supplies the login, password and vendor ID to the
 * base authorization dialog, and its extra condition requires a vendor to be selected.
 */
using System.Windows;
using System.Windows.Controls;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Interaction logic for AddAccountDialogBox.xaml
    /// </summary>
	public partial class AddAccountDialogBox : AuthorizationDialogBox
    {
		protected override AuthorizationViewModel ViewModel
		{
			get { return MainCanvas.DataContext as AuthorizationViewModel; }
		}

        public AddAccountDialogBox()
        {
            InitializeComponent();
            Initialize();

			ActivationInfo[] accountInfo = App.Instance.Activator.GetActivationInfos();
	        if (accountInfo.Length <= 0)
	        {
		        AccountListCanvas.Visibility = Visibility.Collapsed;
				// Once the account list is hidden, the dialog is set to a fixed, shorter height.
				this.Height = 344;
	        }
	        else
	        {
				foreach (var information in App.Instance.Activator.GetActivationInfos())
				{
					// Each entry is formatted through a resource mask with the username as
					// argument 0 and the authority as argument 1, prefixed by a space.
					IdsList.Items.Add(" " + string.Format(App.GetString("AddAccountUsernameMask"), information.Username, information.Authority));
				}
	        }
        }

		/// <summary>
		/// A validation hook: returning false after showing the warning stops the authorization
		/// from going ahead.
		/// </summary>
		protected override bool CheckExtraConditions()
		{
			if (VendorIdComboBox.SelectedIndex < 0)
			{
				DisplayWarningMessage("NoVendorIdSelectedTitle", "NoVendorIdSelectedMessage");
				return false;
			}

			return true;
		}

		public override void DisplayNoInternetConnection()
		{
			DisplayWarningMessage("AddAccountNotConnectedTitle", "AddAccountNotConnectedMessage");
		}

		public override string LoginId
		{
			get { return LoginIdTextBox.Text; }
		}

		public override string Password
		{
			get { return PasswordTextBox.Password; }
		}

		public override string VendorId
		{
			get
			{
				// The selected index is passed straight to the view model, so the combo box items
				// must follow the same order as its sign-in method descriptors. No selection or no
				// descriptor yields an empty string.
				int index = VendorIdComboBox.SelectedIndex;
				if (index < 0) return string.Empty;

				var descriptor = ViewModel.GetSignInMethodDescriptor(index);
				if (descriptor == null) return string.Empty;
				return descriptor.Method;
			}
		}
    }
}
