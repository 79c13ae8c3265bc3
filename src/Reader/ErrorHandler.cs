/*
 * Formats and shows modal error dialogs owned by the main window. Each message is the text, a
 * blank line, then a bracketed category letter and code, so a fulfillment error with value 3 ends
 * in "[F/3]". App errors take their text from a table filled once in the singleton's private
 * constructor. RMSDK errors show a generic text with the code cut from the front of the raw
 * message, and a one-shot flag set by IgnoreNextRmsdkError lets the next one be dropped if it is
 * listed as ignorable.
 */
using System;
using System.Linq;

using System.Diagnostics;
using System.Text;
using System.Windows;

using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.Reader
{
	public class ErrorHandler
	{
		/// <summary>
		/// Codes the one-shot ignore flag may suppress; they are matched as prefixes of the raw
		/// message.
		/// </summary>
		private static readonly string[] s_ignorableRmsdkErrorCodes = new string[] { "W_PKG_BKMK_INVALID" };
		private const string c_rmsdkWarningPrefix = "W_";

		private const string c_errorMessageMask = "{0}\n\n[{1}/{2}]";

		private const string c_generalErrorIdentifier = "E";
		private const string c_fulfillmentErrorIdentifier = "F";
		private const string c_activationErrorIdentifier = "A";
		private const string c_activationForFulfillmentErrorIdentifier = "AF";
		private const string c_rmsdkErrorIdentifier = "R";

		private static ErrorHandler s_instance = new ErrorHandler();

		private string[] m_errorMessages;
		private bool m_ignoreNextRmsdkError;

		public static ErrorHandler Instance
		{
			get { return s_instance; }
		}

		private ErrorHandler()
		{
			// Only Unknown and FailureToCopyDocumentToLibrary get text here; any other ErrorCode formats with
			// an empty message.
			m_errorMessages = new string[Enum.GetValues(typeof (ErrorCode)).Length];
			m_errorMessages[(int) ErrorCode.Unknown] = App.GetString("UnknownErrorMessage");
			m_errorMessages[(int) ErrorCode.FailureToCopyDocumentToLibrary] = App.GetString("FailureToCopyDocumentToLibraryErrorMessage");
		}

		public static bool IsRmsdkWarningMessage(string fullErrorMsg)
		{
			return fullErrorMsg.StartsWith(c_rmsdkWarningPrefix);
		}

		public void ShowAppErrorMessage(ErrorCode code)
		{
			int codeValue = (int)code;
			// Codes with no table entry format as an empty string, so only the tag such as [E/n]
			// tells them apart.
			string errorMessage = string.Format(c_errorMessageMask, m_errorMessages[codeValue], c_generalErrorIdentifier, codeValue);

			ShowErrorMessage(errorMessage);
		}

		public void ShowFulfillmentErrorMessage(string message, FulfillmentError errorCode)
		{
			string errorMessage = string.Format(c_errorMessageMask, message, c_fulfillmentErrorIdentifier, (int)errorCode);

			ShowErrorMessage(errorMessage);
		}

		public void ShowActivationErrorMessage(string message, ActivationError errorCode, bool activationForFulfillment)
		{
			string errorMessage = string.Format(c_errorMessageMask, message, activationForFulfillment ? c_activationForFulfillmentErrorIdentifier : c_activationErrorIdentifier, (int)errorCode);

			ShowErrorMessage(errorMessage);
		}

		public void IgnoreNextRmsdkError()
		{
			m_ignoreNextRmsdkError = true;
		}

		// Called whenever view is switched.  We want to make sure that we don't ignore any errors
		// that have not been handled (via IgnoreNextRmsdkError()) yet, so we should reset the flag.
		public void DoNotIgnoreNextRmsdkError()
		{
			m_ignoreNextRmsdkError = false;
		}

		/// <summary>
		/// Calls to this method are omitted from builds without the DEBUG symbol, so those builds
		/// never show RMSDK errors and never clear the ignore flag here.
		/// </summary>
		[Conditional("DEBUG")]
		public void ShowRmsdkErrorMessage(string message)
		{
			// In debug mode, display a message to the user indicating the error
			string errorCode = FindRmsdkErrorCode(message);

			// The flag is used up by the next RMSDK error whether or not that error is listed, so
			// an unlisted error still shows and the flag does not carry over to a later one.
			if (m_ignoreNextRmsdkError)
			{
				m_ignoreNextRmsdkError = false;
				if (s_ignorableRmsdkErrorCodes.Any(e => message.StartsWith(e)))
				{
					return;		// ignore this specific error
				}
			}

			string errorMessage = string.Format(c_errorMessageMask, App.GetString("RmsdkErrorMessage"), c_rmsdkErrorIdentifier, errorCode);

			ShowErrorMessage(errorMessage);
		}

		/// <summary>
		/// Returns the leading run of uppercase letters and underscores, stopping at the first
		/// other character; "E_IO_FAIL 42" gives "E_IO_FAIL", and a message starting with a digit
		/// or lowercase letter gives an empty code.
		/// </summary>
		private string FindRmsdkErrorCode(string errorMessage)
		{
			StringBuilder retVal = new StringBuilder();

			for (int i = 0; i < errorMessage.Length; i++)
			{
				if ((errorMessage[i] == '_') || (char.IsLetter(errorMessage[i]) && char.IsUpper(errorMessage[i])))
				{
					retVal.Append(errorMessage[i]);
				}
				else
				{
					return retVal.ToString();
				}
			}

			return retVal.ToString();
		}

		private void ShowErrorMessage(string errorMessage)
		{
			new AppMessageDialogBox(App.GetString("FennovanErrorMessageCaption"),
									errorMessage) {Owner = Application.Current.MainWindow}.ShowDialog();
		}
	}
}
