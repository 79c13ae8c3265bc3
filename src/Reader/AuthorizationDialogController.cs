/*
 * Runs a modal login loop. It shows a dialog from the factory, passes the entered credentials to
 * the app's Activator, and repeats while the status is still DisplayingDialog. The activation
 * handlers change the status: AuthError sets it back to DisplayingDialog after showing a message,
 * so the dialog reappears, while success and other errors end the loop. Cancelling the dialog ends
 * it with AuthorizationCancelled. The status is read right after ActivateForAuthority returns, so
 * only handlers that have already run by then affect the loop.
 */
using System;
using System.Windows;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.SyncAndAnalytics;

namespace Fennovan.JalsaVel.Reader
{
    public class AuthorizationDialogController
    {
        #region Public methods

        public bool ActivationCancelled
        {
            get { return m_status == AuthorizationDialogController.AuthorizationStatus.AuthorizationCancelled; }
        }

        public bool ActivationSucceeded
        {
            get { return m_status == AuthorizationDialogController.AuthorizationStatus.AuthorizationSucceeded; }
        }

        /// <summary>
        /// The external handler may be null; in that case results are shown as messages instead of
        /// being passed on.
        /// </summary>
        public AuthorizationDialogController(AuthorizationDialogBoxFactory authorizationDialogBoxFactory,
                                             ActivationCompletionHandler activationCompletionHandler)
        {
            m_authorizationDialogBoxFactory = authorizationDialogBoxFactory;
            m_externalActivationCompletionHandler = activationCompletionHandler;
            m_status = AuthorizationDialogController.AuthorizationStatus.Initialized;
        }

        public void DisplayDialog()
        {
            m_status = AuthorizationDialogController.AuthorizationStatus.DisplayingDialog;

            while (m_status == AuthorizationDialogController.AuthorizationStatus.DisplayingDialog)
            {
                AuthorizationDialogBox authorizationDialogBox = m_authorizationDialogBoxFactory.CreateNewInstance();
                bool? dialogResult = authorizationDialogBox.ShowDialog();
                // A null or false dialog result counts as a cancel and ends the loop.
                if (dialogResult != null && dialogResult.Value)
                {
                    ActivationCompletionHandler authenticationCompletionHandler =
                        new ActivationCompletionHandler(
                            ActivationSucceededHandler,
                            ActivationFailedHandler);

                    App.Instance.Activator.ActivateForAuthority(authorizationDialogBox.VendorId,
                                                                authorizationDialogBox.LoginId,
                                                                authorizationDialogBox.Password,
                                                                authenticationCompletionHandler);

                    // Sync is enabled and the analytics login checked only after the success
                    // handler has set the status.
                    if (m_status == AuthorizationDialogController.AuthorizationStatus.AuthorizationSucceeded)
                    {
                        PersistentSettings.Instance.SyncEnabled = true;
                        CloudService.Instance.CheckAnalyticsLogin();
                    }
                }
                else
                {
                    m_status = AuthorizationDialogController.AuthorizationStatus.AuthorizationCancelled;
                }
            }
        }

        #endregion
        #region Private members

        private enum AuthorizationStatus
        {
            Initialized,
            DisplayingDialog,
            AuthorizationCancelled,
            AuthorizationSucceeded,
            /// <summary>
            /// This value also ends the loop, because the loop continues only while the status is
            /// DisplayingDialog.
            /// </summary>
            AuthorizationFailed
        }

        private readonly AuthorizationDialogBoxFactory m_authorizationDialogBoxFactory;
        private readonly ActivationCompletionHandler m_externalActivationCompletionHandler;
        private AuthorizationStatus m_status;

        #endregion

        /// <summary>
        /// Sets the status that DisplayDialog checks, then either passes success on or shows the
        /// standard success message.
        /// </summary>
        private void ActivationSucceededHandler()
        {
            m_status = AuthorizationDialogController.AuthorizationStatus.AuthorizationSucceeded;

            if (m_externalActivationCompletionHandler != null)
            {
                m_externalActivationCompletionHandler.SuccessHandler();
            }
            else
            {
                App.DisplaySimpleMessage("SuccessfulActivationTitle", "SuccessfulActivationMessage");
            }
        }

        /// <summary>
        /// AuthError keeps the loop running and is always shown locally. Other errors end the loop
        /// and go to the external handler when there is one.
        /// </summary>
        private void ActivationFailedHandler(Interop.RmsdkErrorInformation<ActivationError> error)
        {
            // Keep trying for an authorization error
            if (error.Error == ActivationError.AuthError)
            {
                m_status = AuthorizationDialogController.AuthorizationStatus.DisplayingDialog;

                DisplayErrorMessage(error);
            }
            else
            {
                m_status = AuthorizationDialogController.AuthorizationStatus.AuthorizationFailed;

                if (m_externalActivationCompletionHandler != null)
                {
                    m_externalActivationCompletionHandler.FailureHandler(error);
                }
                else
                {
                    DisplayErrorMessage(error);
                }
            }
        }

        private void DisplayErrorMessage(Interop.RmsdkErrorInformation<ActivationError> error)
        {
            // Unlike the Activator's fulfilment error path, this passes false as the last argument
            // to ShowActivationErrorMessage.
            string message = String.Format(App.GetString("ActivationErrorMask"), error.Message);
            ErrorHandler.Instance.ShowActivationErrorMessage(message, error.Error, false);
        }
    }
}
