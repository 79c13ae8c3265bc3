/*
 * Maps error strings from the native SDK to a caller-defined error value T, matching by code
 * prefix. RmsdkErrorAction pairs a prefix with an optional callback. The callback receives the
 * words of the message after the code, plus a document handle, and a second optional check can
 * report whether the action failed. RmsdkErrorInformation pairs a prefix with a localized message
 * and a handled flag. RmsdkErrorDictionary is filled by subclasses, which provide the list and the
 * generic fallback, and each lookup resets the handled flag of the entry it returns.
 */
using System;
using System.Collections.Generic;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Interop
{
	public class RmsdkErrorAction<T>
	{
		public T Error
		{
			get { return m_error; }
		}

		public bool IsThereErrorAction
		{
			get { return (m_errorAction != null); }
		}

        public bool RepeatableErrorAction
        {
            get { return m_repeatableErrorAction; }
        }

        public bool IsIgnorable
        {
            get { return m_isIgnorable; }
        }

		public RmsdkErrorAction(string errorCode, T error, Action<string[], IntPtr> errorAction, Func<bool> errorActionFailed,
            bool repeatableErrorAction, bool isIgnorable)
		{
			m_errorCode = errorCode;
			m_error = error;
			m_errorAction = errorAction;
            m_errorActionFailed = errorActionFailed;
			m_repeatableErrorAction = repeatableErrorAction;
            m_isIgnorable = isIgnorable;
		}

		/// <summary>
		/// This is a prefix test using string.StartsWith(string), which compares with the current
		/// culture. An empty code therefore matches every message.
		/// </summary>
		public bool Matches(string fullErrorMsg)
		{
			return fullErrorMsg.StartsWith(m_errorCode);
		}

		public void PerformErrorAction(string fullErrorMsg, IntPtr document)
		{
			if (m_errorAction == null)
				return;

			// The first word is the code and is dropped. For example, "CODE a  b" splits to
			// ["CODE","a","b"], and the callback gets ["a","b"]. Runs of spaces produce no empty
			// entries.
			var args = fullErrorMsg.Split(new [] {' '}, StringSplitOptions.RemoveEmptyEntries);
			var relevantArguments = new string[args.Length - 1];
			Array.Copy(args, 1, relevantArguments, 0, relevantArguments.Length);
			m_errorAction(relevantArguments, document);
		}

        public bool PerformErrorActionFailed()
        {
            // Returns false when no failure check was supplied.
            return m_errorActionFailed != null && m_errorActionFailed();
        }

		
		private readonly string m_errorCode;
		private readonly T m_error;
		private readonly Action<string[], IntPtr> m_errorAction;
        private readonly Func<bool> m_errorActionFailed;
        private readonly bool m_repeatableErrorAction;
        private readonly bool m_isIgnorable;
	}

	public class RmsdkErrorInformation<T>
	{
		public T Error
		{
			get { return m_error; }
		}

		public string Message
		{
			get { return m_errorMessage; }
		}

		public bool WasHandled
		{
			get { return m_wasHandled; }
		}

		public RmsdkErrorInformation(string errorCode, T error, string errorMessageResourceId)
		{
			m_errorCode = errorCode;
			m_error = error;
			// The localized text is looked up once here and stored for the lifetime of the entry.
			m_errorMessage = App.GetString(errorMessageResourceId);
			m_wasHandled = false;
		}

		public bool Matches(string errorCode)
		{
			return errorCode.StartsWith(m_errorCode);
		}

		public void SetErrorAsHandled()
		{
			m_wasHandled = true;
		}

		public void ResetHandled()
		{
			m_wasHandled = false;
		}

		private readonly string m_errorCode;
		private readonly T m_error;
		private readonly string m_errorMessage;
		public bool m_wasHandled;
	}

	public abstract class RmsdkErrorDictionary<T>
	{
		public RmsdkErrorDictionary()
		{
			m_errorInfoList = new List<RmsdkErrorInformation<T>>();
		}

		/// <summary>
		/// Every entry is scanned and the last match wins. If the list holds "E_A" and then "E_AB",
		/// the message "E_ABC" returns the "E_AB" entry. A null or empty code throws. Subclasses
		/// must assign m_genericError, because it is returned whenever nothing matches.
		/// </summary>
		public RmsdkErrorInformation<T> GetErrorInformation(string errorCode)
		{
			if (string.IsNullOrEmpty(errorCode))
				throw new ArgumentException("The parameter 'errorCode' should be a valid string.");

			RmsdkErrorInformation<T> errorInfo = null;
			foreach (RmsdkErrorInformation<T> info in m_errorInfoList)
			{
				if (info.Matches(errorCode)) errorInfo = info;
			}
			if (errorInfo == null) errorInfo = m_genericError;

			// Entries are shared across lookups, so the handled flag from an earlier error is
			// cleared before the entry is handed out again.
			errorInfo.ResetHandled();
			return errorInfo;
		}

		protected readonly List<RmsdkErrorInformation<T>> m_errorInfoList;
		protected RmsdkErrorInformation<T> m_genericError;
	}
	
}
