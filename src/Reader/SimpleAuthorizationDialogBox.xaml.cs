/*
 * Defines a factory and the sign-in dialog it creates. The factory stores the continue-link flag,
 * the fulfillment flag and an owner window, and builds a fresh dialog from them on each request.
 * The dialog supplies the login id, password and vendor id from its controls and resources. Its
 * text depends on whether the sign-in is for fulfillment. When the base OK handling sets
 * DialogResult to true, it also signs the user in to the store.
 */
using System.Diagnostics;
using System.Windows;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
    public class SimpleAuthorizationDialogBoxFactory : AuthorizationDialogBoxFactory
    {
        private readonly bool m_showContinueHyperlink;
        private readonly bool m_isAuthorizationForFulfillment;

        public SimpleAuthorizationDialogBoxFactory(bool showContinueHyperlink, bool isAuthorizationForFulfillment, Window ownerWindow)
            : base(ownerWindow)
        {
            m_showContinueHyperlink = showContinueHyperlink;
            m_isAuthorizationForFulfillment = isAuthorizationForFulfillment;
        }

        /// <summary>
        /// Each call gives a new dialog with the same flags and owner, so a closed dialog is never
        /// reused.
        /// </summary>
        public override AuthorizationDialogBox CreateNewInstance()
        {
            return new SimpleAuthorizationDialogBox(m_showContinueHyperlink, m_isAuthorizationForFulfillment)
                       {
                           Owner = OwnerWindow
                       };
        }
    }

    public partial class SimpleAuthorizationDialogBox : AuthorizationDialogBox
    {
        protected override AuthorizationViewModel ViewModel
        {
            // This yields null if the canvas's DataContext is not an AuthorizationViewModel.
            get { return MainCanvas.DataContext as AuthorizationViewModel; }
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
            // The vendor id comes from a string resource, not from user input.
            get { return App.GetString("AuthorizationVendorId"); }
        }

        public SimpleAuthorizationDialogBox(bool showContinueHyperlink, bool isAuthorizationForFulfillment)
        {
            InitializeComponent();
            // Called after InitializeComponent, because the named controls exist only once that
            // call has run.
            Initialize();
            ContinueTextBox.Visibility = showContinueHyperlink ? Visibility.Visible : Visibility.Collapsed;

            // A collapsed continue link is also made unfocusable, so keyboard tabbing cannot reach
            // it.
            if (!showContinueHyperlink)
            {
                ContinueTextBox.Focusable = false;
                ContinueHyperlink.Focusable = false;
            }

            AuthorizationTextBlock.Text = App.GetString(isAuthorizationForFulfillment 
                ? "AuthorizationForFulfillmentText" 
                : "AuthorizationText");
        }

        protected override bool CheckExtraConditions()
        {
            // No checks beyond the base class's.
            return true;
        }

        public override void DisplayNoInternetConnection()
        {
            DisplayWarningMessage("NotConnectedTitle", "NotConnectedMessage");
        }

        private void OnCreateAdobeIDClick(object sender, RoutedEventArgs e)
        {
            Process.Start(App.GetString("AuthorizationCreateIdUrl"));
        }

        private void OnForgotPasswordClick(object sender, RoutedEventArgs e)
        {
            Process.Start(App.GetString("AuthorizationForgotPasswordUrl"));
        }

        private void OnContinueClick(object sender, RoutedEventArgs e)
        {
            // Continuing closes the dialog with a false result, the same as declining sign-in, so
            // the caller's own sign-in path is not taken.
            DialogResult = false;
            Close();
        }

        protected override void OnOkClick(object sender, RoutedEventArgs e)
        {
            base.OnOkClick(sender, e);
            
            // The store sign-in runs only after the base handler accepts. At that point LoginId
            // and Password still read the live control values.
            if (DialogResult == true)
            {
                LibraryBrowserPage.StoreSignInManager.SignIn(LoginId, Password);
            }
        }
    }
}
