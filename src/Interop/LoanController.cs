/*
 * Returns and renews loaned books through native handles, trying each activated account in turn.
 * LoanReturner starts with the first account ID, and its error callback moves on to the next
 * account, then to one anonymous attempt, then records failure. Its done callback collects
 * workflow bits and marks success once both the return and notify bits are present with no error
 * recorded. ReturnLoan reads the success flag right after the native call, so the flag reflects
 * only callbacks that fired before that call returned. LoanUpdater reads the operator URL and
 * resource ID from the document's license and sends one token update per TryNextAccount call. Each
 * class owns a native handle that Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Fennovan.JalsaVel;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Interop
{
	// Returns loans, trying each account in turn.
	public class LoanReturner : IDisposable
	{
		/// <summary>
		/// Single-bit workflow flags that the done callback ORs together; a return counts as
		/// finished only when both bits have been seen.
		/// </summary>
		private const uint c_loanReturnWorkflow = 128u;
		private const uint c_notifyWorkflow = 4096u;

		public LoanReturner(string loanId)
		{
			// The delegates handed to native code are kept in readonly fields so they stay
			// reachable while this object lives; otherwise the garbage collector could collect a
			// delegate whose pointer native code still holds.
			m_loanUpdaterWorkflowDone = LoanUpdaterWorkflowDone;
			m_loanUpdaterWorkflowError = LoanUpdaterWorkflowError;

			m_loanId = loanId;
			// Account IDs are copied once here, so accounts activated after construction are not
			// tried.
			Reader.Activator activator = App.Instance.Activator;
			var accounts = new List<string>(activator.GetNumUserIDs());
			for (int i = 0; i < activator.GetNumUserIDs(); ++i)
				accounts.Add(activator.GetUserID(i));
			m_accounts = accounts.ToArray();
			m_currentAccountIndex = 0;
			// The native handle is released in Dispose, and every callback below is registered
			// against it.
			m_loanReturner = NativeCommandExecutor.Instance.CreateLoanReturner();
			NativeCommandExecutor.Instance.SetDelegateForLoanReturner(
				m_loanReturner,
				m_loanUpdaterWorkflowDone,
				EmptyDrmProcessorClient.Instance.ReportWorkflowProgress,
				m_loanUpdaterWorkflowError,
				EmptyDrmProcessorClient.Instance.RequestPassHash,
				EmptyDrmProcessorClient.Instance.ReportFollowUpUrl
			);
		}

		/// <summary>
		/// Resets all attempt state so the same instance can be reused. It starts with account 0,
		/// or goes straight to the anonymous return when no accounts are activated.
		/// </summary>
		public bool ReturnLoan()
		{
			m_loanReturnSucceeded = false;
			m_loanReturnHadAnError = false;
			m_completedWorkflows = 0;
			m_currentAccountIndex = 0;

			if (m_accounts.Length > 0)
			{
				NativeCommandExecutor.Instance.ReturnLoanForUser(m_loanReturner, m_loanId, m_accounts[0]);
			}
			else
			{
				NativeCommandExecutor.Instance.ReturnLoan(m_loanReturner, m_loanId);
			}

			return m_loanReturnSucceeded;
		}

		/// <summary>
		/// The reported bits are ORed in, so the two workflows may finish in one call or in
		/// separate calls. For example, done(128) and then done(4096) leave 4224, which equals the
		/// mask. Any extra bit makes the equality fail.
		/// </summary>
		private void LoanUpdaterWorkflowDone(uint workflows)
		{
			m_completedWorkflows |= workflows;

			if (m_completedWorkflows == (c_loanReturnWorkflow | c_notifyWorkflow))
			{
				m_loanReturnSucceeded = !m_loanReturnHadAnError;
			}
		}

		/// <summary>
		/// accountsTried is the last account index. With two accounts it is 1. An error at index 0
		/// moves to index 1 and tries the second account. An error at index 1 moves to index 2 and
		/// tries anonymously. An error at index 2 sets the error flag. With no accounts it is -1,
		/// so the first error (from the anonymous start) sets the flag directly.
		/// </summary>
		private void LoanUpdaterWorkflowError(uint workflow, [MarshalAs(UnmanagedType.LPWStr)] string errorCode)
		{
			int numAccounts = m_accounts.Length;
			int accountsTried = numAccounts - 1;

			if (m_currentAccountIndex < accountsTried)
			{
				// Try the next account
				++m_currentAccountIndex;
				NativeCommandExecutor.Instance.ReturnLoanForUser(m_loanReturner, m_loanId, m_accounts[m_currentAccountIndex]);
			}
			else if (m_currentAccountIndex == accountsTried)
			{
				// All of the others have failed, now try anonymous
				++m_currentAccountIndex;
				NativeCommandExecutor.Instance.ReturnLoan(m_loanReturner, m_loanId);
			}
			else
			{
				// The anonymous try failed too, no more accounts to try
				m_loanReturnHadAnError = true;
			}
		}

		public void Dispose()
		{
			NativeCommandExecutor.Instance.DisposeLoanReturner(m_loanReturner);
		}


		private readonly NativeCommandExecutor.WorkflowsDone m_loanUpdaterWorkflowDone;
		private readonly NativeCommandExecutor.ReportWorkflowError m_loanUpdaterWorkflowError;

		private readonly string[] m_accounts;
		private readonly IntPtr m_loanReturner;
		private readonly string m_loanId;
		/// <summary>
		/// Index of the attempt in progress. It equals m_accounts.Length while the anonymous
		/// attempt runs.
		/// </summary>
		private int m_currentAccountIndex;

		private bool m_loanReturnSucceeded;
		private bool m_loanReturnHadAnError;

		// The return is complete once both the return workflow and the notify workflow have finished,
		// assuming that no error was reported meanwhile, which is represented by the 'm_loanReturnHadAnError' variable.
		private uint m_completedWorkflows;
	}


	// Renews loans, trying each account in turn.
	public class LoanUpdater : IDisposable
	{
		/// <summary>
		/// False from the start when no accounts are activated.
		/// </summary>
		public bool AnyMoreAccountsToTry
		{
			get
			{
				return (m_currentAccountIndex < m_accounts.Length);
			}
		}

		/// <summary>
		/// doc is a native document handle whose license supplies the operator URL and resource ID
		/// used for every renewal attempt.
		/// </summary>
		public LoanUpdater(IntPtr doc)
		{
			m_loanUpdaterWorkflowDone = LoanUpdaterWorkflowDone;
			m_loanUpdaterWorkflowError = LoanUpdaterWorkflowError;

			Reader.Activator activator = App.Instance.Activator;
			var accounts = new List<string>(activator.GetNumUserIDs());
			for (int i = 0; i < activator.GetNumUserIDs(); ++i)
				accounts.Add(activator.GetUserID(i));
			m_accounts = accounts.ToArray();
			m_currentAccountIndex = 0;

			m_loanUpdater = NativeCommandExecutor.Instance.CreateLoanUpdater();
			NativeCommandExecutor.Instance.SetDelegateForLoanUpdater(
				m_loanUpdater,
				m_loanUpdaterWorkflowDone,
				EmptyDrmProcessorClient.Instance.ReportWorkflowProgress,
				m_loanUpdaterWorkflowError,
				EmptyDrmProcessorClient.Instance.RequestPassHash,
				EmptyDrmProcessorClient.Instance.ReportFollowUpUrl
			);

			IntPtr license = DocumentDescription.PermissionSet.GetDocumentLicense(doc);
			if (license == IntPtr.Zero)
			{
				// The native updater is released here because a constructor that throws returns no
				// object, so the caller cannot call Dispose on it.
				NativeCommandExecutor.Instance.DisposeLoanUpdater(m_loanUpdater);
				throw new NotSupportedException(
					"It's not possible that a loaned book doesn't have any licenses... In any case, we don't support that case.");
			}

			// The buffer is sized from the native size query plus two, and its capacity is passed
			// as the buffer length the native call may fill.
			var operatorUrl = new StringBuilder(NativeCommandExecutor.Instance.GetLicenseOperatorUrlSize(license) + 2);
			NativeCommandExecutor.Instance.GetLicenseOperatorUrl(license, operatorUrl, operatorUrl.Capacity);
			m_operatorUrl = operatorUrl.ToString();

			var resourceId = new StringBuilder(NativeCommandExecutor.Instance.GetLicenseResourceIdSize(license) + 2);
			NativeCommandExecutor.Instance.GetLicenseResourceId(license, resourceId, resourceId.Capacity);
			m_resourceId = resourceId.ToString();
		}

		/// <summary>
		/// Uses the current account and then advances, so after n calls the index equals n. Once
		/// every account has been used, the next call throws.
		/// </summary>
		public void TryNextAccount()
		{
			if (!AnyMoreAccountsToTry)
				throw new InvalidOperationException("You should not call TryNextAccount() after all accounts have been exhausted.");

			NativeCommandExecutor.Instance.UpdateLoanTokenUser(m_loanUpdater, m_operatorUrl, m_resourceId, m_accounts[m_currentAccountIndex]);
			++m_currentAccountIndex;
		}

		/// <summary>
		/// Registered as the native done callback, but it ignores the reported workflows, so this
		/// class keeps no result.
		/// </summary>
		private void LoanUpdaterWorkflowDone(uint workflows)
		{
		}

		private void LoanUpdaterWorkflowError(uint workflow, [MarshalAs(UnmanagedType.LPWStr)] string errorCode)
		{
		}

		public void Dispose()
		{
			NativeCommandExecutor.Instance.DisposeLoanUpdater(m_loanUpdater);
		}

		private readonly NativeCommandExecutor.WorkflowsDone m_loanUpdaterWorkflowDone;
		private readonly NativeCommandExecutor.ReportWorkflowError m_loanUpdaterWorkflowError;

		private readonly string[] m_accounts;
		private readonly IntPtr m_loanUpdater;
		private readonly string m_operatorUrl;
		private readonly string m_resourceId;
		private int m_currentAccountIndex;
	}
}
