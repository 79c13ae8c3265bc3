/*
 * Wraps a native activator handle. The constructor creates the handle, registers managed callbacks
 * and loads the list of activated accounts. An activation request stores its completion handler,
 * clears the last error and calls native code. Native code reports errors through
 * ReportWorkflowError, which records m_currentError, and WorkflowsDone then calls the failure or
 * success handler. m_activationInfos keeps the primary account first, matching
 * PersistentSettings.PrimaryUserId. Fulfiller and LibraryViewModel must be set before the methods
 * that use them run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Runtime.InteropServices;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
    public class Activator
    {
        #region Public members

        public Fulfiller Fulfiller { private get; set; }

        public LibraryViewModel LibraryViewModel { private get; set; }

        #endregion

        #region Constructor

        public Activator()
        {
            m_activationInfos = new List<ActivationInfo>();
            m_errorDictionary = new ActivationErrorDictionary();
            m_currentError = null;
            m_currentActivationCompletionHandler = null;

            // Used by ActivateJoinedAccountsAndFulfill: success starts fulfilment, and failure
            // shows an activation error message.
            m_joinedAccountActivationHandler = new ActivationCompletionHandler(HandleSuccessfulJoinedAccountActivation,
                                                                               HandleFailedJoinedAccountActivation);

            // The delegates are kept in fields so they stay referenced while native code may call
            // them. Delegates passed to native code without a managed reference can be garbage
            // collected.
            m_workflowsDone = new NativeCommandExecutor.WorkflowsDone(WorkflowsDone);
            m_reportWorkflowProgress = new NativeCommandExecutor.ReportWorkflowProgress(ReportWorkflowProgress);
            m_reportWorkflowError = new NativeCommandExecutor.ReportWorkflowError(ReportWorkflowError);
            m_requestPassHash = new NativeCommandExecutor.RequestPassHash(RequestPassHash);
            m_reportFollowUpUrl = new NativeCommandExecutor.ReportFollowUpURL(ReportFollowUpURL);
            m_nativeAuthorizer = NativeCommandExecutor.Instance.CreateActivator();

            NativeCommandExecutor.Instance.SetDelegateForActivator(m_nativeAuthorizer, m_workflowsDone, m_reportWorkflowProgress, m_reportWorkflowError, m_requestPassHash, m_reportFollowUpUrl);

            // Loading here means IsActivated and the other getters are correct right after
            // construction.
            RefreshUserIDList();
        }

        #endregion

        #region Other Public methods

        /// <summary>
        /// Clears the native activation, the local list and the stored primary id, then refreshes
        /// the indicators, which needs LibraryViewModel to be set.
        /// </summary>
        public void Deactivate()
        {
            NativeCommandExecutor.Instance.Deactivate(m_nativeAuthorizer);
            m_activationInfos.Clear();
            PersistentSettings.Instance.PrimaryUserId = string.Empty;
            LibraryViewModel.UpdateAuthorizationIndicators();
        }

        public bool IsActivated()
        {
            return m_activationInfos.Count > 0;
        }

        public string GetUserID(int index)
        {
            return m_activationInfos[index].UserId;
        }

        public int GetNumUserIDs()
        {
            return m_activationInfos.Count;
        }

        public string GetFirstUsername()
        {
            if (m_activationInfos.Count <= 0)
                return string.Empty;

            return m_activationInfos[0].Username;
        }

        public ActivationInfo[] GetActivationInfos()
        {
            return m_activationInfos.ToArray();
        }

        public void ChangePrimaryAccount(string userId)
        {
            // An unknown id throws. Otherwise the entry moves to the front and the others keep
            // their order: [A,B,C] with C becomes [C,A,B].
            if (!m_activationInfos.Any(a => a.UserId == userId))
                throw new ArgumentException("The given User ID cannot be found.");

            int index = m_activationInfos.FindIndex(a => a.UserId == userId);
            ActivationInfo primaryInfo = m_activationInfos[index];
            m_activationInfos.RemoveAt(index);
            m_activationInfos.Insert(0, primaryInfo);
            PersistentSettings.Instance.PrimaryUserId = primaryInfo.UserId;
        }

        public void ActivateJoinedAccountsAndFulfill()
        {
            // The handler and error are reset before the native call because WorkflowsDone reads
            // both.
            m_currentActivationCompletionHandler = m_joinedAccountActivationHandler;
            m_currentError = null;
            NativeCommandExecutor.Instance.ActivateJoinedAccounts(m_nativeAuthorizer);
        }

        public void ActivateForAuthority(string authority, string account, string password, ActivationCompletionHandler activationHandler)
        {
            m_currentActivationCompletionHandler = activationHandler;
            m_currentError = null;
            NativeCommandExecutor.Instance.ActivateForAuthority(m_nativeAuthorizer, authority, account, password);
            // Indicators are refreshed once the native call returns, whatever the outcome.
            LibraryViewModel.UpdateAuthorizationIndicators();
        }

        #endregion

        #region Event Handler

        private void HandleSuccessfulJoinedAccountActivation()
        {
            Fulfiller.Fulfill();
        }

        private void HandleFailedJoinedAccountActivation(RmsdkErrorInformation<ActivationError> error)
        {
            // Wraps the error text in the resource mask "ActivationForFulfillmentErrorMask" before
            // it is shown.
            string message = String.Format(App.GetString("ActivationForFulfillmentErrorMask"), error.Message);
            ErrorHandler.Instance.ShowActivationErrorMessage(message, error.Error, true);
        }

        /// <summary>
        /// A recorded, unhandled error calls the failure handler once and is marked handled, so a
        /// repeated callback does not report it again. The success path needs no error and
        /// workflows equal to c_activateWorkflow; any other combination does nothing.
        /// </summary>
        private void WorkflowsDone(UInt32 workflows)
        {
            if (m_currentError != null && !m_currentError.WasHandled)
            {
                m_currentActivationCompletionHandler.FailureHandler(m_currentError);
                m_currentError.SetErrorAsHandled();
            }
            else if (m_currentError == null && workflows == c_activateWorkflow)
            {
                // Only on success, refresh our list of activated user ids and continue
                RefreshUserIDList();
                m_currentActivationCompletionHandler.SuccessHandler();
            }
        }

        private void ReportWorkflowProgress(UInt32 workflow,
            [MarshalAs(UnmanagedType.LPWStr)]
            string title, double progress) {}

        private void ReportWorkflowError(UInt32 workflow,
            [MarshalAs(UnmanagedType.LPWStr)]
            string errorCode)
        {
            // Only the latest error is kept; it is looked up by its code in the error dictionary.
            m_currentError = m_errorDictionary.GetErrorInformation(errorCode);
        }
        
        private void RequestPassHash() {}
        
        private void ReportFollowUpURL(
            [MarshalAs(UnmanagedType.LPWStr)]
            string url) {}

        #endregion

        #region Helper Methods

        /// <summary>
        /// Clears the list, refreshes the native cache and rebuilds the list, skipping entries
        /// whose conversion throws. If the stored primary is B and native returns A,B,C, the list
        /// becomes [B,A,C]. With no stored primary, the first entry becomes primary and is saved. A
        /// stored primary that is not found leaves the native order and the setting unchanged.
        /// </summary>
        private void RefreshUserIDList()
        {
            m_activationInfos.Clear();

            NativeCommandExecutor.Instance.UpdateActivationCache(m_nativeAuthorizer);

            int numUserIDs = NativeCommandExecutor.Instance.GetNumberOfActivations(m_nativeAuthorizer);
            if (numUserIDs > 0)
            {
                ActivationInfo primaryInfo = null;

                for (int i = 0; i < numUserIDs; ++i)
                {
                    ActivationInfo activationInfo = null;
                    try
                    {
                        IntPtr nativeActivationInfo = NativeCommandExecutor.Instance.GetActivationAt(m_nativeAuthorizer,
                                                                                                     i);
                        activationInfo = new ActivationInfo(nativeActivationInfo);
                    }
                    catch (Exception e)
                    {
                        continue;
                    }

                    if (activationInfo.UserId == PersistentSettings.Instance.PrimaryUserId)
                        primaryInfo = activationInfo;
                    else
                        m_activationInfos.Add(activationInfo);
                }

                if (primaryInfo != null)
                    m_activationInfos.Insert(0, primaryInfo);

                if (String.IsNullOrEmpty(PersistentSettings.Instance.PrimaryUserId) && m_activationInfos.Count > 0)
                    PersistentSettings.Instance.PrimaryUserId = m_activationInfos[0].UserId;
            }
        }

        #endregion

        #region Private members

        /// <summary>
        /// The workflow value WorkflowsDone must receive for the success path to run.
        /// </summary>
        private const UInt32 c_activateWorkflow = 16;

        private readonly ActivationCompletionHandler m_joinedAccountActivationHandler;

        private readonly NativeCommandExecutor.WorkflowsDone m_workflowsDone;
        private readonly NativeCommandExecutor.ReportWorkflowProgress m_reportWorkflowProgress;
        private readonly NativeCommandExecutor.ReportWorkflowError m_reportWorkflowError;
        private readonly NativeCommandExecutor.RequestPassHash m_requestPassHash;
        private readonly NativeCommandExecutor.ReportFollowUpURL m_reportFollowUpUrl;
        private readonly IntPtr m_nativeAuthorizer;
        private readonly ActivationErrorDictionary m_errorDictionary;
        /// <summary>
        /// When the list is non-empty, index 0 is the primary account.
        /// </summary>
        private List<ActivationInfo> m_activationInfos;
        private RmsdkErrorInformation<ActivationError> m_currentError;
        private ActivationCompletionHandler m_currentActivationCompletionHandler;

        #endregion
    }
}
