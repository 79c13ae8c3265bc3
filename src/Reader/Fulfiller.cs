using System;
using System.Linq;
using System.Runtime.InteropServices;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.SyncAndAnalytics;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Drives native acquisition of protected books from acquisition bytes, retrying with other
    /// user IDs and joined accounts when a license is held by another user.
    /// </summary>
    public class Fulfiller
    {
        /// <summary>
        /// Workflow bitmask value that on its own counts as a plain success and gets the download
        /// complete message.
        /// </summary>
        private const int c_notifyWorkflow = 0x1000;

        // The native code will supply these delegates with arguments.
        private readonly NativeCommandExecutor.WorkflowsDone m_workflowsDone;
        /// <summary>
        /// Delegates are kept in fields so they stay alive as long as the native side may call
        /// them; locals would be collected and leave the native side calling freed code.
        /// </summary>
        private readonly NativeCommandExecutor.ReportWorkflowProgress m_reportWorkflowProgress;
        private readonly NativeCommandExecutor.ReportWorkflowError m_reportWorkflowError;
        private readonly NativeCommandExecutor.RequestPassHash m_requestPassHash;
        private readonly NativeCommandExecutor.ReportFollowUpURL m_reportFollowUpUrl;
        
        /// <summary>
        /// A pointer to the native Fulfiller instance.
        /// </summary>
        private readonly IntPtr m_nativeFulfiller;
        private readonly Activator m_activator;
        private readonly FulfillmentErrorDictionary m_errorDictionary;

        // We keep track of the "current" user ID (e.g. the user ID that will be used for signing license server requests) because it can
        // change during multi-step fulfillment workflows to use a different device on the same account if the current one is not activated.
        private int m_currentUserIDIndex;

        // We keep track of the current document so we can set the ACSUri argument of Fulfill().
        // We keep the bytes in Fulfill(), set this variable and then call Fulfill() again multiple times.
        private byte[] m_currentBytes;

        // True if we use the joined accounts API to fulfill, false if not.
        private bool m_usingJoinedAccounts;

        // We record the user IDs as we try to fulfill them so we don't repeat ourselves when trying joined accounts.
        private System.Collections.Generic.HashSet<string> m_alreadyTriedUserIDs;

        // We set this to not null in ReportWorkflowError if an error occurred.
        private RmsdkErrorInformation<FulfillmentError> m_currentError;

        // Determines if the fulfillment succeeded, used when the fulfillment could have multiple steps.
        private bool m_fulfillmentSucceeded;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Fulfiller"/> class.
        /// </summary>
        /// <param name="activator">
        /// The <see cref="Activator"/> for this application.
        /// </param>
        public Fulfiller(Activator activator)
        {
            m_activator = activator;
            // Links the activator back to this instance, used when joined accounts are activated
            // and fulfillment is retried.
            activator.Fulfiller = this;

            m_errorDictionary = new FulfillmentErrorDictionary();
            m_alreadyTriedUserIDs = new System.Collections.Generic.HashSet<string>();

            // Create delegates for the native code to use.
            m_workflowsDone = WorkflowsDone;
            m_reportWorkflowProgress = ReportWorkflowProgress;
            m_reportWorkflowError = ReportWorkflowError;
            m_requestPassHash = RequestPassHash;
            m_reportFollowUpUrl = ReportFollowUpURL;

            // The native fulfiller must exist before its callbacks can be registered on it.
            m_nativeFulfiller = NativeCommandExecutor.Instance.CreateFulfiller();

            NativeCommandExecutor.Instance.SetDelegateForFulfiller(m_nativeFulfiller, m_workflowsDone, m_reportWorkflowProgress,
                m_reportWorkflowError, m_requestPassHash, m_reportFollowUpUrl);

            // Starts with the first user ID and the plain, non-joined mode.
            m_currentUserIDIndex = 0;
            m_usingJoinedAccounts = false;
            m_currentError = null;
        }

        /// <summary>
        /// Fulfills ACSM bytes to create an ACSMResponse.
        /// </summary>
        /// <param name="bytes">
        /// The bytes of the ACSM data.
        /// </param>
        /// <returns>
        /// True if the fulfillment succeeded, false if not.
        /// </returns>
        private bool Fulfill(byte[] bytes)
        {
            // Cleared first because it is only set true inside WorkflowsDone during the native
            // call; if no success callback arrives this returns false.
            m_fulfillmentSucceeded = false;
            // The error of an earlier attempt is cleared, so a retry that succeeds counts as a
            // success.
            m_currentError = null;
            // Kept so retries in TryNextUserID and the public Fulfill() can resend the same bytes.
            m_currentBytes = bytes;

            // Trigger a callback to WorkflowsDone().
            NativeCommandExecutor.Instance.FulfillForUser(m_nativeFulfiller, m_activator.GetUserID(m_currentUserIDIndex), bytes, bytes.Length);

            // Read after the native call returns, relying on WorkflowsDone having run during that
            // call.
            return m_fulfillmentSucceeded;
        }

        /// <summary>
        /// Fulfills a local ACSM file.
        /// </summary>
        /// <param name="filename">
        /// The name of the file to fulfill.
        /// </param>
        /// <param name="acquisitionMethodType">
        /// The acquisition method used to acquire the filename (web browser, welcome site, manual selection, etc.).
        /// </param>
        /// <returns>
        /// True if the fulfillment succeeded, false if not.
        /// </returns>
        public bool FulfillFile(string filename, AcquisitionMethodType acquisitionMethodType)
        {
            App.Instance.Library.SetAcquisitionMethodType(acquisitionMethodType);
            // Reading happens after the acquisition method is set, so a read failure throws before
            // ResetAcquisitionMethodType and leaves the method set.
            var bytes = System.IO.File.ReadAllBytes(filename);

            var retVal = Fulfill(bytes);
            App.Instance.Library.ResetAcquisitionMethodType();

            return retVal;
        }

        /// <summary>
        /// Fulfills the current ACSM file again. This is supported because multi-step fulfillment workflows need to call Fulfill()
        /// multiple times.
        /// </summary>
        /// <returns>
        /// True if the fulfillment succeeded, false if not.
        /// </returns>
        public bool Fulfill()
        {
            // Also null after any completed attempt, since WorkflowsDone clears the bytes once it
            // shows a response.
            if (m_currentBytes == null)
            {
                throw new System.InvalidOperationException("Fulfiller.Fulfill() should not be called when Fulfill(byte[] bytes) wasn't called before.");
            }

            return Fulfill(m_currentBytes);
        }

        /// <summary>
        /// Attempts to try the next user synchronization ID for fulfillment and fulfills the current document with it.
        /// </summary>
        /// <returns>
        /// True if we tried another user ID and false if we already tried all user IDs.
        /// </returns>
        private bool TryNextUserID()
        {
            // The current ID is marked tried first so joined mode never repeats it.
            m_alreadyTriedUserIDs.Add(m_activator.GetUserID(m_currentUserIDIndex));

            // Find next user ID that hasn't been tried in any mode and try fulfilling again.
            if (m_usingJoinedAccounts)
            {
                // In joined mode the index only moves forward; once it reaches the count every ID
                // has been skipped or tried and false is returned.
                while (m_currentUserIDIndex < m_activator.GetNumUserIDs())
                {
                    if (!m_alreadyTriedUserIDs.Contains(m_activator.GetUserID(m_currentUserIDIndex)))
                    {
                        // Fulfill() nests a further WorkflowsDone, which may call TryNextUserID
                        // again, so retries recurse until one works or all are exhausted.
                        Fulfill();
                        return true;
                    }

                    m_currentUserIDIndex++;
                }
            }
            else
            {
                // If there are more device/account combos, switch to that.
                if (m_currentUserIDIndex < m_activator.GetNumUserIDs() - 1)
                {
                    m_currentUserIDIndex++;
                    Fulfill();
                }
                else
                {
                    // Mode and index change before activation because joined activation goes on to
                    // fulfill, which reads both.
                    m_usingJoinedAccounts = true;
                    m_currentUserIDIndex = 0;
                    m_activator.ActivateJoinedAccountsAndFulfill();
                }

                // Non-joined mode always reports that another attempt was started.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Displays an error message to the user.
        /// </summary>
        /// <param name="errorInfo">
        /// An RmsdkErrorInformation instance for the FulfillmentError enum.
        /// </param>
        private void DisplayErrorMessage(RmsdkErrorInformation<FulfillmentError> errorInfo)
        {
            string message = string.Format(App.GetString("FulfillmentErrorMask"), errorInfo.Message);
            ErrorHandler.Instance.ShowFulfillmentErrorMessage(message, errorInfo.Error);
        }

        /// <summary>
        /// Native callback after all fulfillment related work is done.
        /// </summary>
        /// <param name="workflows">A bitmask of all workflows that was processed.</param>
        /// <remarks>For activation requests, this callback will be invoked after all in-flight asynchronous tasks are done.
        /// If a follow-up URL is specified, those asynchronous tasks are replied non-activated.
        /// </remarks>
        private void WorkflowsDone(uint workflows)
        {
            // A false value leaves the retry state alone so a later callback can finish the same
            // fulfillment.
            bool displayResponse = true;
            if(m_currentError != null)
            {
                switch(m_currentError.Error)
                {
                    case FulfillmentError.NotActivated:
                    {
                        this.DisplayErrorMessage(this.m_currentError);
                        break;
                    }

                    case FulfillmentError.LicenseAlreadyFulfilledByAnotherUser:
                    {
                        // Only this error retries with other user IDs; every other error is shown
                        // straight away.
                        if(this.TryNextUserID())
                        {
                            // A retry is already running, so state is kept and this callback shows
                            // nothing.
                            displayResponse = false; // This is to hide the empty request dialog.
                        }
                        else
                        {
                            this.DisplayErrorMessage(this.m_currentError);
                        }
                        break;
                    }

                    default:
                    {
                        this.DisplayErrorMessage(this.m_currentError);
                        break;
                    }
                }
            }
            else
            {
                // In case of success, m_currentError is null.
                if(workflows == c_notifyWorkflow)
                {
                    // Show download complete message.
                    App.DisplaySimpleMessage(@"SuccessfulFultillmentTitle", @"SuccessfulFulfillmentMessage");
                }
                else
                {
                    // This occurs when multiple fulfillment workflows are returned at the same time.
                    // Examples include a fulfillment with a Return URL where the ERights workflow happens first,
                    // followed by a Notify workflow. In case of error m_currentError is not null.
                    displayResponse = false;
                }
            }

            if(displayResponse)
            {
                // Clears all retry state so the next acquisition starts from the first user ID in
                // non-joined mode.
                m_currentUserIDIndex = 0;
                m_currentBytes = null;
                m_usingJoinedAccounts = false;
                m_alreadyTriedUserIDs.Clear();

                if(m_currentError == null)
                {
                    m_fulfillmentSucceeded = true;
                }
                else
                {
                    // The error is cleared only here, after it has been shown, so it cannot affect
                    // the next fulfillment.
                    m_currentError = null;
                }
            }
        }

        /// <summary>
        /// Native callback to update UI for a specific workflow. Used to update on multi-step workflows.
        /// </summary>
        /// <param name="workflow">Current workflow identifier.</param>
        /// <param name="title">Current workflow title.</param>
        /// <param name="progress">Current workflow progress.</param>
        private void ReportWorkflowProgress(uint workflow, [MarshalAs(UnmanagedType.LPWStr)] string title, double progress)
        {
        }

        /// <summary>
        /// Native callback on a workflow error.
        /// </summary>
        /// <param name="workflow">The current workflow identifier.</param>
        /// <param name="errorCode">The XML error code.</param>
        /// <remarks>Please note that errorCode will be freed after this function is called.</remarks>
        private void ReportWorkflowError(uint workflow, [MarshalAs(UnmanagedType.LPWStr)] string errorCode)
        {
            // Example errorCode data only has XML namespace and error element.  No description.
            // <adept:error xmlns:adept="http://ns.adobe.com/adept" data="E_ADEPT_ENCRYPTED_DRM"/>
            m_currentError = m_errorDictionary.GetErrorInformation(errorCode);
        }

        /// <summary>
        /// Native callback to request device passhash in base64-format.  (Currently not implemented).
        /// </summary>
        /// <remarks>
        /// This callback will be invoked for workflows that contain:
        /// |- Device activation
        /// |- Unregistered user credentials or device node
        /// </remarks>
        private void RequestPassHash()
        {
        }

        /// <summary>
        /// Native callback on follow-up URL for strong-binding.
        /// </summary>
        /// <param name="url">The follow-up URL.</param>
        /// <remarks>This function is invoked when strong-binding is enabled.
        /// Please note that url will be freed after this function is called.</remarks>
        private void ReportFollowUpURL([MarshalAs(UnmanagedType.LPWStr)] string url)
        {
        }
    }
}
