/*
 * Opens a protected document through NativeCommandExecutor and works through the errors the native
 * layer reports, retrying when a handler has fixed the cause. Load calls CreateDocument in a loop.
 * Reported problems arrive through registered callbacks, which look the message up in an
 * error-action table and run either a recovery step (password, pass hash, other loan accounts,
 * adding an account) or a failure handler. These steps reach the loop only through shared flags:
 * m_loadAgain requests another attempt, m_criticalFailureHappened ends with no document, and
 * Result and Password carry the outcome.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Interop
{
    public class DocumentLoader
    {
        #region Nested types
        private enum LoadState
        {
            LS_INITIAL = 0,
            LS_INCOMPLETE = 1,
            LS_COMPLETE = 2,
            LS_ERROR = 3
        }
        #endregion

        #region Member variables
        /// <summary>
        /// The delegates are kept in fields so they stay reachable while this loader lives; native
        /// code that holds a callback pointer must not call a delegate the garbage collector has
        /// already collected.
        /// </summary>
        private readonly NativeCommandExecutor.LoadStateCallback     m_loadStateCallback;
        private readonly NativeCommandExecutor.ErrorCallback         m_loadErrorCallback;
        private readonly NativeCommandExecutor.PasswordRequiredCallback m_passwordRequiredCallback;
        private readonly NativeCommandExecutor.ErrorListChangeCallback m_errorListChangeCallback;

        private readonly DocLoadErrorActionDictionary                m_errorActionDictionary;
        private readonly string                                      m_uri;
        private readonly string                                      m_mimeType;
        private readonly Action<string>                              m_errorHandler;
        private readonly bool                                        m_isSilentMode;

        /// <summary>
        /// Set when loading must stop; Load then disposes any document it got and returns
        /// IntPtr.Zero.
        /// </summary>
        private bool                                                 m_criticalFailureHappened;
        /// <summary>
        /// Set by recovery steps to ask Load for another CreateDocument attempt; Load clears it
        /// before each retry.
        /// </summary>
        private bool                                                 m_loadAgain;
        /// <summary>
        /// The action last run for a reported error; if the same error comes again and its action
        /// is not repeatable, the recovery counts as failed.
        /// </summary>
        private RmsdkErrorAction<DocLoadError>                       m_currentLoadError;
        /// <summary>
        /// False while Load runs and true once it returns, so errors reported afterwards go to
        /// m_errorHandler when one was given.
        /// </summary>
        private bool                                                 m_passErrorsThrough;
        /// <summary>
        /// Created by the first loan-error action in a Load and kept until the next Load disposes
        /// it, so later calls move through the accounts instead of starting over.
        /// </summary>
        private LoanUpdater                                          m_loanUpdater;
        /// <summary>
        /// Lets HandleWrongPassHash tolerate one repeated pass-hash error before giving up.
        /// </summary>
        private bool                                                 m_passHashAlreadyFailed;
        #endregion

        #region Constants
        /// <summary>
        /// The AddPassHash return codes that RequestPassHash treats as success; any other value
        /// locks the document.
        /// </summary>
        private const int c_passHashNoChange = 1;
        private const int c_passHashAccepted = 2;
        #endregion

        #region Properties
        /// <summary>
        /// Credentials tried before any prompt; replaced by what the user enters and set to null
        /// after a rejection.
        /// </summary>
        public DocumentPassword Password { get; private set; }
        /// <summary>
        /// NotLoadedYet until Load ends; handlers set LockedFile or LoadError, and Load sets
        /// SuccessfullyLoaded when no critical failure was flagged.
        /// </summary>
        public DocLoadResult Result { get; private set; }
        #endregion

        #region Constructors
        public DocumentLoader(string uri, string mimeType, bool isSilentMode)
            : this(uri, mimeType, isSilentMode, null, null)
        { }

        /// <summary>
        /// In silent mode no messages or dialogs appear; any step that would prompt marks the
        /// document LockedFile instead.
        /// </summary>
        public DocumentLoader(string uri, string mimeType, bool isSilentMode, DocumentPassword password, Action<string> errorHandler)
        {
            m_uri = uri;
            m_mimeType = mimeType;
            m_errorHandler = errorHandler;
            Password = password;
            Result = DocLoadResult.NotLoadedYet;
            m_isSilentMode = isSilentMode;

            m_loadStateCallback        = LoadStateCallback;
            m_loadErrorCallback        = ErrorCallback;
            m_passwordRequiredCallback = PasswordRequiredCallback;
            m_errorListChangeCallback  = ErrorListChangeCallback;

            // set up dictionaries
            m_errorActionDictionary = new DocLoadErrorActionDictionary();
           
            // This is a complimentary error to W_PDF_STD_SECURITY_PASSWORD that you get when you try to load the document with null password and/or identity
            m_errorActionDictionary.AddErrorAction(new RmsdkErrorAction<DocLoadError>("E_ADEPT_CORE_PASSHASH_NOT_FOUND",
                                                                                      DocLoadError.PassHashRequired,
                                                                                      RequestPassHash,
                                                                                      HandleWrongPassHash,
                                                                                      false,
                                                                                      false));
            // This is a complimentary error to E_ADEPT_CORE_PASSHASH_NOT_FOUND that you get when you try to load the document with null password, but correct identity
            m_errorActionDictionary.AddErrorAction(new RmsdkErrorAction<DocLoadError>("W_PDF_STD_SECURITY_PASSWORD",
                                                                                      DocLoadError.PasswordRequired,
                                                                                      null,
                                                                                      HandleWrongPassword,
                                                                                      false,
                                                                                      false));
            // Each entry ties a native error code to a DocLoadError, an optional recovery action
            // and an optional failure handler; entries without an action go straight to the
            // failure path in ExecuteErrorAction. Only the user-not-activated entry sets the fifth
            // argument, and only the two package entries set the sixth.
            m_errorActionDictionary.AddErrorAction(new RmsdkErrorAction<DocLoadError>("E_ADEPT_CORE_NO_LICENSE",
                                                                                      DocLoadError.NoLicensePresent,
                                                                                      null,
                                                                                      HandleNoLicense,
                                                                                      false,
                                                                                      false));
            m_errorActionDictionary.AddErrorAction(new RmsdkErrorAction<DocLoadError>("E_ADEPT_NO_VALID_LICENSE",
                                                                                      DocLoadError.NoValidLicense,
                                                                                      null,
                                                                                      HandleNoLicense,
                                                                                      false,
                                                                                      false));
            m_errorActionDictionary.AddErrorAction(new RmsdkErrorAction<DocLoadError>("W_ADEPT_CORE_EXPIRED",
                                                                                      DocLoadError.LoanExpired,
                                                                                      null,
                                                                                      HandleLoanExpired,
                                                                                      false,
                                                                                      false));
            // All three loan-token errors share CheckLoanWithMultipleAccounts, so any of them
            // moves on to the next account.
            m_errorActionDictionary.AddErrorAction(new RmsdkErrorAction<DocLoadError>("W_ADEPT_CORE_NO_LOAN_TOKENS_FOUND",
                                                                                      DocLoadError.LoanTokensNotPresent,
                                                                                      CheckLoanWithMultipleAccounts,
                                                                                      null,
                                                                                      false,
                                                                                      false));
            m_errorActionDictionary.AddErrorAction(new RmsdkErrorAction<DocLoadError>("W_ADEPT_CORE_LOAN_TOKEN_NOT_FOUND",
                                                                                      DocLoadError.LoanTokenNotFound,
                                                                                      CheckLoanWithMultipleAccounts,
                                                                                      null,
                                                                                      false,
                                                                                      false));
            m_errorActionDictionary.AddErrorAction(new RmsdkErrorAction<DocLoadError>("W_ADEPT_CORE_LOAN_NOT_ON_RECORD",
                                                                                      DocLoadError.LoanNotOnRecord,
                                                                                      CheckLoanWithMultipleAccounts,
                                                                                      null,
                                                                                      false,
                                                                                      false));
            m_errorActionDictionary.AddErrorAction(new RmsdkErrorAction<DocLoadError>("E_ADEPT_CORE_USER_NOT_ACTIVATED",
                                                                                      DocLoadError.AddAccountRequired,
                                                                                      AddAccount,
                                                                                      null,
                                                                                      true,
                                                                                      false));
            m_errorActionDictionary.AddErrorAction(new RmsdkErrorAction<DocLoadError>("E_PKG_BAD_REF",
                                                                                      DocLoadError.PackageBadReference,
                                                                                      null,
                                                                                      null,
                                                                                      false,
                                                                                      true));
            m_errorActionDictionary.AddErrorAction(new RmsdkErrorAction<DocLoadError>("E_PKG_MISSING_ATTR",
                                                                                      DocLoadError.PackageMissingAttribute,
                                                                                      null,
                                                                                      null,
                                                                                      false,
                                                                                      true));
        }
        #endregion

        #region Properties and methods

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets the catch below also catch corrupted-state
        /// exceptions, such as access violations raised in native code, which .NET Framework
        /// otherwise lets pass.
        /// </summary>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public IntPtr Load()
        {
            // Per-load state is reset so the same loader can run Load again.
            m_loadAgain = false;
            m_criticalFailureHappened = false;
            m_currentLoadError = null;
            m_passErrorsThrough = false;
            m_passHashAlreadyFailed = false;
            IntPtr document = IntPtr.Zero;

            // A LoanUpdater from an earlier Load is dropped, so account trials start over.
            if (m_loanUpdater != null)
            {
                m_loanUpdater.Dispose();
                m_loanUpdater = null;
            }

            while (true)
            {
                bool loadThrewException = false;
                try
                {
                    // Errors and password requests for this call come in through the callbacks,
                    // which run ExecuteErrorAction and the handlers that set the flags tested
                    // below.
                    document = NativeCommandExecutor.Instance.CreateDocument(m_uri, m_mimeType, m_loadStateCallback, m_loadErrorCallback, m_passwordRequiredCallback, m_errorListChangeCallback, out loadThrewException);
                }
                catch
                {
                    // A managed exception and a native one reported through loadThrewException are
                    // handled the same way: a message, no retry, and LoadError.
                    DisplayMessage("RmsdkLoadExceptionTitle", "RmsdkLoadExceptionMessage");
                    m_loadAgain = false;
                    m_criticalFailureHappened = true;
                    Result = DocLoadResult.LoadError;
                }
                if (loadThrewException)
                {
                    DisplayMessage("RmsdkLoadExceptionTitle", "RmsdkLoadExceptionMessage");
                    m_loadAgain = false;
                    m_criticalFailureHappened = true;
                    Result = DocLoadResult.LoadError;
                }
                // If no step asked for another attempt, this document, good or bad, is the result.
                if (!m_loadAgain)
                {
                    break;
                }
                // The previous attempt's native document is released before the next
                // CreateDocument call.
                if (document != IntPtr.Zero)
                {
                    // If critical failure happened document pointer might contain garbage
                    NativeCommandExecutor.Instance.DisposeDocument(document);
                    document = IntPtr.Zero;
                }
                m_loadAgain = false;
            }

            if (m_criticalFailureHappened)
            {
                if (document != IntPtr.Zero)
                {
                    // If critical failure happened document pointer might contain garbage
                    NativeCommandExecutor.Instance.DisposeDocument(document);
                    document = IntPtr.Zero;
                }
            }
            else
            {
                // SuccessfullyLoaded replaces whatever a handler set to Result unless a critical
                // failure was flagged.
                Result = DocLoadResult.SuccessfullyLoaded;
            }

            // From here on, reported errors go to m_errorHandler; the next Load resets this.
            m_passErrorsThrough = true;
            
            return document;
        }

        /// <summary>
        /// Decides what a reported error does, in this order. Unmatched warnings are ignored, and
        /// any other unmatched error stops the load. Ignorable entries are skipped. A missing
        /// action, or a repeat of the current non-repeatable error, takes the failure path.
        /// Otherwise the action runs. Example: W_PDF_STD_SECURITY_PASSWORD has no action, so it
        /// goes straight to PerformErrorActionFailed, and a false result from that stops the load.
        /// </summary>
        private void ExecuteErrorAction(RmsdkErrorAction<DocLoadError> errorAction, string fullErrorMsg, IntPtr document)
        {
            // if we are Updating the Error List, we call the errorHandler to display the warnings to the user
            // and return without executing the error actions
            if (m_passErrorsThrough && m_errorHandler != null)
            {
                m_errorHandler(fullErrorMsg);
                return;
            }
            
            // After Load, when no error handler was given, errors still reach these checks; once a
            // critical failure is flagged, later errors change nothing.
            if (m_criticalFailureHappened)
                return;

            if (errorAction == null)
            {
                if (Reader.ErrorHandler.IsRmsdkWarningMessage(fullErrorMsg))
                    return;

                HandleNoKnownError();
                m_criticalFailureHappened = true;
                m_loadAgain = false;
                return;
            }

            if (errorAction.IsIgnorable)
                return;

            // A repeat of the error whose action already ran means that action did not help,
            // unless the entry allows repeats.
            if (!errorAction.IsThereErrorAction ||
                (m_currentLoadError != null && errorAction.Error == m_currentLoadError.Error && !errorAction.RepeatableErrorAction))
            {
                if (!errorAction.PerformErrorActionFailed())
                {
                    m_criticalFailureHappened = true;
                    m_loadAgain = false;
                }
                return;
            }

            // Recorded before running the action, so a repeat of this error is caught by the check
            // above.
            m_currentLoadError = errorAction;

            errorAction.PerformErrorAction(fullErrorMsg, document);
        }

        private void DisplayMessage(string titleResourceId, string messageResourceId)
        {
            // Silent mode suppresses the message only; callers still learn the outcome from
            // Result.
            if (!m_isSilentMode)
                Reader.App.DisplaySimpleMessage(titleResourceId, messageResourceId);
        }
        
        #region Callbacks

        private void LoadStateCallback(int state)
        {
        }

        private void ErrorCallback(IntPtr errorPtr, IntPtr document)
        {
            // The native message is ANSI text; GetErrorAction throws ArgumentException if the
            // string comes back null or empty.
            string errorMsg = Marshal.PtrToStringAnsi(errorPtr);
            RmsdkErrorAction<DocLoadError> errorAction = m_errorActionDictionary.GetErrorAction(errorMsg);
            ExecuteErrorAction(errorAction, errorMsg, document);
        }

        // Called when the error List changes
        private void ErrorListChangeCallback(IntPtr document)
        {
            // The list needs to be updated manually to get the proper list
            NativeCommandExecutor.Instance.UpdateErrorList(document);

            // Get the number of errors in the error list
            int numErrors = NativeCommandExecutor.Instance.GetNumErrors(document);

            // What is the problem? The "GetErrorAt" returns the last N errors. So at 0 it gives the last error, at 1 it gives the next to last, etc...
            // Therefore we cant call it on 0,1,2 ... (N-1) properly, because it will jump back and force from last to first error, if the list changes,
            // Here we fix it by checking the list ourselves after every update
            System.Collections.Generic.List<string> errorList = new System.Collections.Generic.List<string>(); // This is our correct list

            // Get all the errors from the API's list
            for (int i = 0; i < numErrors; ++i)
            {
                int errorSize = NativeCommandExecutor.Instance.GetErrorAtSize(document, i);
                // The buffer gets room beyond the reported size, and its capacity is what
                // GetErrorAt is told it may fill.
                var errorSB = new System.Text.StringBuilder(errorSize + 2);
                NativeCommandExecutor.Instance.GetErrorAt(document, i, errorSB, errorSB.Capacity);
                string errorMsg = errorSB.ToString();
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    errorList.Add(errorMsg);
                }
            }

            // Only the message collected last, from the highest index that had text, is acted on.
            RmsdkErrorAction<DocLoadError> errorAction = m_errorActionDictionary.GetErrorAction(errorList.Last());
            ExecuteErrorAction(errorAction, errorList.Last(), document);
        }

        /// <summary>
        /// Called when the document needs a user password. If the PasswordRequired entry is already
        /// current, a password was asked for earlier in this Load, so null is set instead of asking
        /// again. Otherwise a set DocumentSimplePassword from the caller is used as it is. Failing
        /// that, the user is prompted, or, in silent mode, the document is locked.
        /// </summary>
        private void PasswordRequiredCallback(IntPtr document)
        {
            //we already corrected the password
            if(m_currentLoadError != null && m_currentLoadError.Error == DocLoadError.PasswordRequired)
            {
                NativeCommandExecutor.Instance.SetDocumentPassword(document, null);
            }
            else
            {
                String password = string.Empty;

                // order of precedence:
                // 1) If Password is set, try it.
                // 2) If Password is blank, prompt the user for a password.
                // 3) If we're in silent mode, fail.  Otherwise, prompt the user for a password.

                // We are only handling the case where the password is set when PasswordRequired is the first error.
                // All errors are retried for multiple account workflows and all non-password error information, such as PassHash, is discarded.
                // This is okay for JalsaVel's needs.  No application-driven PassHash challenges are supported from DoSilent.

                // No customers have one book that needs a password while another book also needs a password.
                // If one comes along, we'll have to fix.

                if (Password != null && 
                    Password.IsSet && 
                    Password is DocumentSimplePassword)
                {
                    DocumentSimplePassword simplePassword = Password as DocumentSimplePassword;
                    password = simplePassword.Text;
                }
                else
                {
                    // Marks the password as asked for, so a second request in this Load takes the
                    // first branch.
                    m_currentLoadError = m_errorActionDictionary.GetErrorAction(DocLoadError.PasswordRequired);
                    if (m_currentLoadError == null)
                        throw new InvalidDataException("The ErrorActionDictionary should always have an error action for \"password required\".");

                    if (m_isSilentMode)
                    {
                        Result = DocLoadResult.LockedFile;
                        m_criticalFailureHappened = true;
                        m_loadAgain = false;
                        return;
                    }

                    var dialogBox = new PasswordDialogBox();
                    var appCast = Application.Current as App;
                    // The dialog is owned by the window that hosts the library page.
                    dialogBox.Owner = (Window)appCast.LibraryPage.Parent;
                    bool? dialogResult = dialogBox.ShowDialog();
                    // Closing the dialog (null) and cancelling it (false) both lock the document.
                    if (!dialogResult.HasValue || !dialogResult.Value)
                    {
                        Result = DocLoadResult.LockedFile;
                        m_criticalFailureHappened = true;
                        m_loadAgain = false;
                        return;
                    }
                    else
                    {
                        password = dialogBox.Password;

                        // Kept so that Password holds what the user typed after Load returns.
                        Password = new DocumentSimplePassword(password);
                    }
                }

                NativeCommandExecutor.Instance.SetDocumentPassword(document, password);
            }

            // We do not set up critical failure and loadAgain yet. These depend on load result presence of PassHash.
        }

        /// <summary>
        /// Runs when a pass hash is required. Credentials come from Password if it holds set
        /// DocumentPassHashCredentials; otherwise they come from a dialog, unless in silent mode.
        /// They go to a short-lived native pass-hash processor that uses the no-op
        /// EmptyDrmProcessorClient callbacks, and AddPassHash receives the first request argument.
        /// On success the load is retried; every failure path locks the document.
        /// </summary>
        private void RequestPassHash(string[] requestArgs, IntPtr document)
        {
            string user = string.Empty;
            string pass = string.Empty;

            // Same ordering conventions as PasswordRequiredCallback

            if( Password != null && 
                Password.IsSet && 
                Password is DocumentPassHashCredentials )
            {
                DocumentPassHashCredentials passHashPassword = Password as DocumentPassHashCredentials;
                user = passHashPassword.Username;
                pass = passHashPassword.Password;
            }
            else
            {
                if (m_isSilentMode)
                {
                    Result = DocLoadResult.LockedFile;
                    m_criticalFailureHappened = true;
                    m_loadAgain = false;
                    return;
                }

                var dialogBox = new PassHashDialogBox();
                var appCast = Application.Current as App;
                dialogBox.Owner = (Window)appCast.LibraryPage.Parent;

                bool? dialogResult = dialogBox.ShowDialog();
                if (!dialogResult.HasValue || !dialogResult.Value)
                {
                    Result = DocLoadResult.LockedFile;
                    m_criticalFailureHappened = true;
                    m_loadAgain = false;
                    return;
                }

                user = dialogBox.Username;
                pass = dialogBox.Password;

                Password = new DocumentPassHashCredentials(user, pass);
            }
            
            IntPtr passHashProcessor = NativeCommandExecutor.Instance.CreatePassHashProcessor(user, pass);
            // A zero handle means no processor was created.
            if (passHashProcessor == IntPtr.Zero)
            {
                Result = DocLoadResult.LockedFile;
                m_criticalFailureHappened = true;
                m_loadAgain = false;
                return;
            }

            NativeCommandExecutor.Instance.SetDelegateForPassHash(passHashProcessor,
                                                                  EmptyDrmProcessorClient.Instance.WorkflowsDone,
                                                                  EmptyDrmProcessorClient.Instance.ReportWorkflowProgress,
                                                                  EmptyDrmProcessorClient.Instance.ReportWorkflowError,
                                                                  EmptyDrmProcessorClient.Instance.RequestPassHash,
                                                                  EmptyDrmProcessorClient.Instance.ReportFollowUpUrl);

            int result = NativeCommandExecutor.Instance.AddPassHash(passHashProcessor, requestArgs[0]);
            // Only the accepted and no-change codes count as success.
            if (result != c_passHashAccepted && result != c_passHashNoChange)
            {
                NativeCommandExecutor.Instance.DisposePassHashProcessor(passHashProcessor);
                Result = DocLoadResult.LockedFile;
                m_criticalFailureHappened = true;
                m_loadAgain = false;
                return;
            }

            // The processor is released on this path and on the failure path above, so none
            // outlives this call.
            NativeCommandExecutor.Instance.DisposePassHashProcessor(passHashProcessor);

            m_criticalFailureHappened = false;
            m_loadAgain = true;
        }

        /// <summary>
        /// Works through the user's accounts when a loan token is missing. The first call in a Load
        /// builds a LoanUpdater for this document; each call asks it for the next account and
        /// requests a retry. When it reports none left, the load stops as LockedFile; if building
        /// or advancing it throws, the load stops as LoadError.
        /// </summary>
        private void CheckLoanWithMultipleAccounts(string[] requestArgs, IntPtr document)
        {
            // Only an updater that exists and has run out of accounts ends the search, so each
            // Load gets at least one attempt.
            if (m_loanUpdater != null && !m_loanUpdater.AnyMoreAccountsToTry)
            {
                DisplayMessage("NoLicenseTitle", "NoLicenseMessage");
                Result = DocLoadResult.LockedFile;
                m_criticalFailureHappened = true;
                m_loadAgain = false;
            }
            else
            {
                try
                {
                    if (m_loanUpdater == null)
                        m_loanUpdater = new LoanUpdater(document);
                    m_loanUpdater.TryNextAccount();
                    m_criticalFailureHappened = false;
                    m_loadAgain = true;
                }
                catch (Exception)
                {
                    DisplayMessage("NoLicenseTitle", "NoLicenseMessage");
                    Result = DocLoadResult.LoadError;
                    m_criticalFailureHappened = true;
                    m_loadAgain = false;
                }
            }
        }

        /// <summary>
        /// Asks the user to add or activate an account. The dialog factory depends on whether the
        /// app is already activated: an add-account dialog if it is, a plain authorization dialog
        /// if not. Success and failure arrive through the completion handlers, which set the flags;
        /// a cancelled dialog locks the document here.
        /// </summary>
        private void AddAccount(string[] requestArgs, IntPtr document)
        {
            if (m_isSilentMode)
            {
                Result = DocLoadResult.LockedFile;
                m_criticalFailureHappened = true;
                m_loadAgain = false;
                return;
            }

            AuthorizationDialogBoxFactory authorizationDialogBoxFactory = Reader.App.Instance.Activator.IsActivated()
                                                                              ? (AuthorizationDialogBoxFactory) new AddAccountDialogBoxFactory(Application.Current.MainWindow)
                                                                              : new SimpleAuthorizationDialogBoxFactory(false, false, Application.Current.MainWindow);

            var completionHandler = new ActivationCompletionHandler(AddAccountSucceededHandler, AddAccountFailedHandler);

            var activationDialogController = new AuthorizationDialogController(authorizationDialogBoxFactory, completionHandler);
            activationDialogController.DisplayDialog();

            if (activationDialogController.ActivationCancelled)
            {
                DisplayMessage("NoLicenseTitle", "NoLicenseMessage");
                Result = DocLoadResult.LockedFile;

                m_criticalFailureHappened = true;
                m_loadAgain = false;
            }
        }

        /// <summary>
        /// Asks Load for another attempt now that an account has been added.
        /// </summary>
        private void AddAccountSucceededHandler()
        {
            m_criticalFailureHappened = false;
            m_loadAgain = true;
        }

        /// <summary>
        /// Shows its message directly rather than through DisplayMessage; it is only wired up by
        /// AddAccount, which has already returned in silent mode.
        /// </summary>
        private void AddAccountFailedHandler(RmsdkErrorInformation<ActivationError> error)
        {
            Reader.App.DisplaySimpleMessage("CredentialsFailedTitle", "CredentialsFailedMessage");
            Result = DocLoadResult.LockedFile;

            m_criticalFailureHappened = true;
            m_loadAgain = false;
        }

        /// <summary>
        /// The caller, ExecuteErrorAction, sets the failure flags after this.
        /// </summary>
        private void HandleNoKnownError()
        {
            DisplayMessage("NoKnownErrorTitle", "NoKnownErrorMessage");
            Result = DocLoadResult.LoadError;
        }
        
        #region ErrorAction Delegates
        /// <summary>
        /// Failure handler for a repeated pass-hash error. The first repeat in a Load only sets
        /// m_passHashAlreadyFailed and returns true; the second clears Password, shows a message,
        /// locks the document and returns false. Load resets the flag.
        /// </summary>
        private bool HandleWrongPassHash()
        {
            if (m_passHashAlreadyFailed)
            {
                Password = null;
                DisplayMessage("PassHashNotAcceptedTitle", "PassHashNotAcceptedMessage");
                Result = DocLoadResult.LockedFile;
                return false;
            }
            else
            {
                m_passHashAlreadyFailed = true;
                return true;
            }
        }

        // Opposite to HandleWrongPassHash the user might be presenting password000 as pass hash for ADEPT_PASSWORD_BASIC
        // Because of this there is no retry at this point if pass hash is present.
        private bool HandleWrongPassword()
        {
            // Cleared so the rejected password is not offered again on a later Load.
            Password = null;
            DisplayMessage("PasswordNotAcceptedTitle", "PasswordNotAcceptedMessage");
            Result = DocLoadResult.LockedFile;
            return false;
        }

        /// <summary>
        /// Shared by both no-license entries.
        /// </summary>
        private bool HandleNoLicense()
        {
            DisplayMessage("NoLicenseTitle", "NoLicenseMessage");
            Result = DocLoadResult.LockedFile;
            return false;
        }

        private bool HandleLoanExpired()
        {
            DisplayMessage("LoanExpiredTitle", "LoanExpiredMessage");
            Result = DocLoadResult.LockedFile;
            return false;
        }
        #endregion
        #endregion
        #endregion
    }

    /// <summary>
    /// A single shared set of do-nothing callbacks that RequestPassHash gives to each native
    /// pass-hash processor. The delegates are created once in the private constructor and held by
    /// the static instance, so they stay reachable for the life of the process.
    /// </summary>
    public class EmptyDrmProcessorClient
    {
        #region Static members
        private static readonly EmptyDrmProcessorClient s_instance;
        public static EmptyDrmProcessorClient Instance { get { return s_instance; } }

        static EmptyDrmProcessorClient()
        {
            s_instance = new EmptyDrmProcessorClient();
        }
        #endregion

        #region Member variables
        private readonly NativeCommandExecutor.WorkflowsDone           m_workflowsDone;
        private readonly NativeCommandExecutor.ReportWorkflowProgress  m_reportWorkflowProgress;
        private readonly NativeCommandExecutor.ReportWorkflowError     m_reportWorkflowError;
        private readonly NativeCommandExecutor.RequestPassHash         m_requestPassHash;
        private readonly NativeCommandExecutor.ReportFollowUpURL       m_reportFollowUpUrl;
        #endregion
        #region Properties
        internal NativeCommandExecutor.WorkflowsDone WorkflowsDone
        {
            get { return m_workflowsDone; }
        }
        internal NativeCommandExecutor.ReportWorkflowProgress ReportWorkflowProgress
        {
            get { return m_reportWorkflowProgress; }
        }
        internal NativeCommandExecutor.ReportWorkflowError ReportWorkflowError
        {
            get { return m_reportWorkflowError; }
        }
        internal NativeCommandExecutor.RequestPassHash RequestPassHash
        {
            get { return m_requestPassHash; }
        }
        internal NativeCommandExecutor.ReportFollowUpURL ReportFollowUpUrl
        {
            get { return m_reportFollowUpUrl; }
        }
        #endregion
        #region Constructors
        private EmptyDrmProcessorClient()
        {
            m_workflowsDone         = WorkflowsDoneImpl;
            m_reportWorkflowProgress= ReportWorkflowProgressImpl;
            m_reportWorkflowError   = ReportWorkflowErrorImpl;
            m_requestPassHash       = RequestPassHashImpl;
            m_reportFollowUpUrl     = ReportFollowUpURLImpl;
        }
        #endregion

        /// <summary>
        /// Each callback ignores its arguments; the LPWStr attributes read the native strings as
        /// UTF-16.
        /// </summary>
        private void WorkflowsDoneImpl(uint workflows)                          { }
        private void ReportWorkflowProgressImpl(uint workflow,
                                                [MarshalAs(UnmanagedType.LPWStr)] string title, 
                                                double progress)                { }
        private void ReportWorkflowErrorImpl(uint workflow,
                                             [MarshalAs(UnmanagedType.LPWStr)] string errorCode)   { }
        private void RequestPassHashImpl()                                      { }
        private void ReportFollowUpURLImpl([MarshalAs(UnmanagedType.LPWStr)] string url)       { }
    }
}
