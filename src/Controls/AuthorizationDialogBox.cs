using System.Windows;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// Base of the dialogs that ask for an account to authorize the reader. The caller reads
    /// VendorId, LoginId and Password once ShowDialog returns true.
    /// </summary>
    public abstract class AuthorizationDialogBox : ReaderDialog, IAuthorizationDialogBox
    {
        protected abstract AuthorizationViewModel ViewModel { get; }

        public abstract string LoginId { get; }

        public abstract string Password { get; }

        public abstract string VendorId { get; }

        /// <summary>
        /// Checks the fields only the subclass knows about, showing its own warning when one
        /// fails.
        /// </summary>
        protected abstract bool CheckExtraConditions();

        public abstract void DisplayNoInternetConnection();

        /// <summary>
        /// Called by the subclass after InitializeComponent: the shared authorization view model
        /// becomes the data context and starts loading the sign-in providers, reporting a lost
        /// connection back to this dialog.
        /// </summary>
        protected void Initialize()
        {
            ViewModelLocator locator = (ViewModelLocator)App.Instance.FindResource("viewModelLocator");
            AuthorizationViewModel viewModel = locator.AuthorizationViewModel;

            DataContext = viewModel;
            viewModel.AuthorizationDialogBox = this;
            viewModel.PopulateSignInDescriptors(Dispatcher);
        }

        /// <summary>
        /// Closes the dialog with a true result once an id and a password are entered and the
        /// subclass conditions hold; otherwise the dialog stays open.
        /// </summary>
        protected virtual void OnOkClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(LoginId) || string.IsNullOrEmpty(Password))
            {
                return;
            }

            if (!CheckExtraConditions())
            {
                return;
            }

            DialogResult = true;
        }

        /// <summary>
        /// Shows a warning over this dialog; both texts are string resource keys.
        /// </summary>
        protected void DisplayWarningMessage(string titleKey, string messageKey)
        {
            MessageBox.Show(this, App.GetString(messageKey), App.GetString(titleKey),
                            MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Closing without a result counts as cancelled for the caller of ShowDialog.
        /// </summary>
        public void CloseDialog()
        {
            Close();
        }
    }
}
