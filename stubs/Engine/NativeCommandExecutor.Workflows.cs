// Stand-in for the native reading/DRM engine, which cannot be had: this is not the engine itself.
// Workflows: activation is a local sign-in record kept in the registry; fulfilment, loan return
// and loan update need licence servers, so they are always refused. Callbacks run synchronously
// inside the call that starts the workflow.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Fennovan.JalsaVel.Settings;
using Microsoft.Win32;

namespace Fennovan.JalsaVel.Interop
{
    internal partial class NativeCommandExecutor
    {
        /// <summary>
        /// Keeps sign-in records as numbered subkeys under the current user's activation key and
        /// hands each one out as a record handle, while fulfiller and loan objects only pass a
        /// refusal to their delegates. ActivateForAuthority writes a record but leaves the handle
        /// list as it was, so GetNumberOfActivations and GetActivationAt show a new record only
        /// after UpdateActivationCache, which Deactivate calls itself. Each refresh drops the
        /// record handles it handed out before, so handles from GetActivationAt stop working once
        /// the cache is updated again. Workflows call the Done and Error delegates directly, so
        /// SetDelegateFor… must run on a handle before any workflow starts on it.
        /// </summary>
        private const uint c_activateWorkflow = 0x10;
        private const uint c_fulfillWorkflow = 0x20;
        private const uint c_loanReturnWorkflow = 0x80;
        private const uint c_updateLoansWorkflow = 0x100;
        private const string c_noLicenseServerError = "E_STANDIN_NO_LICENSE_SERVER";

        /// <summary>
        /// The layout SyncAndAnalytics/ActivationCredentials reads: under the activation key, one
        /// subkey per record whose default value is "credentials", holding one subkey per field
        /// with the field name as default value and the field in "value".
        /// </summary>
        private const string c_activationKey = "\\Activation";
        private const string c_credentialsType = "credentials";
        private const string c_valueName = "value";
        private const string c_methodName = "method";
        private const string c_userField = "user";
        private const string c_usernameField = "username";
        private static readonly string[] s_certificateFields = { "pkcs12", "licenseCertificate", "privateLicenseKey", "authenticationCertificate" };

        /// <summary>
        /// A workflow client; the stand-in reports only errors and completions.
        /// </summary>
        private class DrmClient
        {
            public WorkflowsDone Done;
            public ReportWorkflowError Error;

            public void Set(WorkflowsDone done, ReportWorkflowProgress progress, ReportWorkflowError error,
                RequestPassHash passHash, ReportFollowUpURL followUp)
            {
                Done = done;
                Error = error;
            }

            /// <summary>
            /// A workflow that needs a licence server: reports the refusal, then the end.
            /// </summary>
            public void Refuse(uint workflow)
            {
                Error(workflow, c_noLicenseServerError);
                Done(workflow);
            }
        }

        private sealed class ActivatorClient : DrmClient
        {
            public readonly List<IntPtr> Activations = new List<IntPtr>();
        }

        private sealed class ActivationRecord
        {
            public string UserId = string.Empty;
            public string Username = string.Empty;
            public string Authority = string.Empty;
        }

        private sealed class LibraryClient
        {
        }

        #region Library (content records come only from fulfilment, which is refused)
        public IntPtr CreateLibrary()
        {
            return AddObject(new LibraryClient());
        }

        /// <summary>
        /// The library holds no records, so it is loaded at once.
        /// </summary>
        public void SetDelegateForLibrary(IntPtr library, LibraryLoaded libraryLoaded, ContentRecordAdded contentRecordAdded,
            ContentRecordChanged contentRecordChanged, ContentRecordRemoved contentRecordRemoved, ThumbnailChanged thumbnailChanged)
        {
            libraryLoaded(library);
        }

        public void GetContentUrl(IntPtr contentRecord, StringBuilder url, int capacity)
        {
            FillBuffer(url, capacity, string.Empty);
        }
        #endregion

        #region Activation
        public IntPtr CreateActivator()
        {
            return AddObject(new ActivatorClient());
        }

        public void SetDelegateForActivator(IntPtr activator, WorkflowsDone workflowsDone, ReportWorkflowProgress reportWorkflowProgress,
            ReportWorkflowError reportWorkflowError, RequestPassHash requestPassHash, ReportFollowUpURL reportFollowUpUrl)
        {
            GetObject<ActivatorClient>(activator).Set(workflowsDone, reportWorkflowProgress, reportWorkflowError, requestPassHash, reportFollowUpUrl);
        }

        private static string ActivationKeyPath
        {
            get { return AppSettings.ActivationRegistryPath + c_activationKey; }
        }

        /// <summary>
        /// Signs the account in: keeps its record (unless the account already has one) and reports
        /// the activation done.
        /// </summary>
        public void ActivateForAuthority(IntPtr activator, string authority, string account, string password)
        {
            ActivatorClient client = GetObject<ActivatorClient>(activator);
            if (!ReadActivations().Any(a => a.Username == account && a.Authority == authority))
            {
                using (RegistryKey activationKey = Registry.CurrentUser.CreateSubKey(ActivationKeyPath))
                {
                    int number = 0;
                    while (activationKey.GetSubKeyNames().Contains(number.ToString("D4")))
                    {
                        number++;
                    }
                    using (RegistryKey record = activationKey.CreateSubKey(number.ToString("D4")))
                    {
                        record.SetValue(string.Empty, c_credentialsType);
                        List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>(c_userField, UserIdOf(authority, account)),
                            new KeyValuePair<string, string>(c_usernameField, account)
                        };
                        // The stand-in issues no certificates or keys: those fields are kept empty.
                        fields.AddRange(s_certificateFields.Select(f => new KeyValuePair<string, string>(f, string.Empty)));
                        for (int i = 0; i < fields.Count; i++)
                        {
                            using (RegistryKey field = record.CreateSubKey(i.ToString("D4")))
                            {
                                field.SetValue(string.Empty, fields[i].Key);
                                field.SetValue(c_valueName, fields[i].Value);
                                if (fields[i].Key == c_usernameField)
                                {
                                    field.SetValue(c_methodName, authority);
                                }
                            }
                        }
                    }
                }
            }
            client.Done(c_activateWorkflow);
        }

        /// <summary>
        /// The account's user: a name-based (version 5, URL namespace) UUID of "method:account", so
        /// the same account is the same user wherever it signs in.
        /// </summary>
        private static string UserIdOf(string authority, string account)
        {
            byte[] urlNamespace = { 0x6b, 0xa7, 0xb8, 0x11, 0x9d, 0xad, 0x11, 0xd1, 0x80, 0xb4, 0x00, 0xc0, 0x4f, 0xd4, 0x30, 0xc8 };
            byte[] hash;
            using (SHA1 sha1 = SHA1.Create())
            {
                hash = sha1.ComputeHash(urlNamespace.Concat(Encoding.UTF8.GetBytes(authority + ":" + account)).ToArray());
            }
            hash[6] = (byte)((hash[6] & 0x0F) | 0x50);
            hash[8] = (byte)((hash[8] & 0x3F) | 0x80);
            string hex = string.Concat(hash.Take(16).Select(b => b.ToString("x2")));
            return "urn:uuid:" + hex.Insert(20, "-").Insert(16, "-").Insert(12, "-").Insert(8, "-");
        }

        /// <summary>
        /// There are no joined accounts besides the local records, so this is done at once.
        /// </summary>
        public void ActivateJoinedAccounts(IntPtr activator)
        {
            GetObject<ActivatorClient>(activator).Done(c_activateWorkflow);
        }

        /// <summary>
        /// Removes every activation record.
        /// </summary>
        public void Deactivate(IntPtr activator)
        {
            using (RegistryKey activationKey = Registry.CurrentUser.OpenSubKey(ActivationKeyPath, true))
            {
                if (activationKey == null)
                {
                    return;
                }
                foreach (string name in activationKey.GetSubKeyNames())
                {
                    bool isRecord;
                    using (RegistryKey record = activationKey.OpenSubKey(name))
                    {
                        isRecord = c_credentialsType.Equals(record.GetValue(string.Empty));
                    }
                    if (isRecord)
                    {
                        activationKey.DeleteSubKeyTree(name);
                    }
                }
            }
            UpdateActivationCache(activator);
        }

        private static List<ActivationRecord> ReadActivations()
        {
            List<ActivationRecord> records = new List<ActivationRecord>();
            using (RegistryKey activationKey = Registry.CurrentUser.OpenSubKey(ActivationKeyPath))
            {
                if (activationKey == null)
                {
                    return records;
                }
                foreach (string name in activationKey.GetSubKeyNames())
                {
                    using (RegistryKey recordKey = activationKey.OpenSubKey(name))
                    {
                        if (!c_credentialsType.Equals(recordKey.GetValue(string.Empty)))
                        {
                            continue;
                        }
                        ActivationRecord record = new ActivationRecord();
                        foreach (string fieldName in recordKey.GetSubKeyNames())
                        {
                            using (RegistryKey field = recordKey.OpenSubKey(fieldName))
                            {
                                string value = Convert.ToString(field.GetValue(c_valueName));
                                if (c_userField.Equals(field.GetValue(string.Empty)))
                                {
                                    record.UserId = value;
                                }
                                else if (c_usernameField.Equals(field.GetValue(string.Empty)))
                                {
                                    record.Username = value;
                                    record.Authority = Convert.ToString(field.GetValue(c_methodName));
                                }
                            }
                        }
                        records.Add(record);
                    }
                }
            }
            return records;
        }

        public void UpdateActivationCache(IntPtr activator)
        {
            ActivatorClient client = GetObject<ActivatorClient>(activator);
            client.Activations.ForEach(RemoveObject);
            client.Activations.Clear();
            client.Activations.AddRange(ReadActivations().Select(AddObject));
        }

        public int GetNumberOfActivations(IntPtr activator)
        {
            return GetObject<ActivatorClient>(activator).Activations.Count;
        }

        public IntPtr GetActivationAt(IntPtr activator, int index)
        {
            return GetObject<ActivatorClient>(activator).Activations[index];
        }

        public void GetUserId(IntPtr activation, StringBuilder userId, int capacity)
        {
            FillBuffer(userId, capacity, GetObject<ActivationRecord>(activation).UserId);
        }

        public int GetActivationUsernameSize(IntPtr activation)
        {
            return GetObject<ActivationRecord>(activation).Username.Length;
        }

        public void GetActivationUsername(IntPtr activation, StringBuilder username, int capacity)
        {
            FillBuffer(username, capacity, GetObject<ActivationRecord>(activation).Username);
        }

        public int GetActivationAuthoritySize(IntPtr activation)
        {
            return GetObject<ActivationRecord>(activation).Authority.Length;
        }

        public void GetActivationAuthority(IntPtr activation, StringBuilder authority, int capacity)
        {
            FillBuffer(authority, capacity, GetObject<ActivationRecord>(activation).Authority);
        }
        #endregion

        #region Fulfilment and loans (refused: they need licence servers)
        public IntPtr CreateFulfiller()
        {
            return AddObject(new DrmClient());
        }

        public void SetDelegateForFulfiller(IntPtr fulfiller, WorkflowsDone workflowsDone, ReportWorkflowProgress reportWorkflowProgress,
            ReportWorkflowError reportWorkflowError, RequestPassHash requestPassHash, ReportFollowUpURL reportFollowUpUrl)
        {
            GetObject<DrmClient>(fulfiller).Set(workflowsDone, reportWorkflowProgress, reportWorkflowError, requestPassHash, reportFollowUpUrl);
        }

        public void FulfillForUser(IntPtr fulfiller, string userId, byte[] acsm, int length)
        {
            GetObject<DrmClient>(fulfiller).Refuse(c_fulfillWorkflow);
        }

        public IntPtr CreateLoanReturner()
        {
            return AddObject(new DrmClient());
        }

        public void SetDelegateForLoanReturner(IntPtr loanReturner, WorkflowsDone workflowsDone, ReportWorkflowProgress reportWorkflowProgress,
            ReportWorkflowError reportWorkflowError, RequestPassHash requestPassHash, ReportFollowUpURL reportFollowUpUrl)
        {
            GetObject<DrmClient>(loanReturner).Set(workflowsDone, reportWorkflowProgress, reportWorkflowError, requestPassHash, reportFollowUpUrl);
        }

        public void ReturnLoanForUser(IntPtr loanReturner, string loanId, string userId)
        {
            GetObject<DrmClient>(loanReturner).Refuse(c_loanReturnWorkflow);
        }

        public void ReturnLoan(IntPtr loanReturner, string loanId)
        {
            GetObject<DrmClient>(loanReturner).Refuse(c_loanReturnWorkflow);
        }

        public void DisposeLoanReturner(IntPtr loanReturner)
        {
            RemoveObject(loanReturner);
        }

        public IntPtr CreateLoanUpdater()
        {
            return AddObject(new DrmClient());
        }

        public void SetDelegateForLoanUpdater(IntPtr loanUpdater, WorkflowsDone workflowsDone, ReportWorkflowProgress reportWorkflowProgress,
            ReportWorkflowError reportWorkflowError, RequestPassHash requestPassHash, ReportFollowUpURL reportFollowUpUrl)
        {
            GetObject<DrmClient>(loanUpdater).Set(workflowsDone, reportWorkflowProgress, reportWorkflowError, requestPassHash, reportFollowUpUrl);
        }

        public void UpdateLoanTokenUser(IntPtr loanUpdater, string operatorUrl, string resourceId, string userId)
        {
            GetObject<DrmClient>(loanUpdater).Refuse(c_updateLoansWorkflow);
        }

        public void DisposeLoanUpdater(IntPtr loanUpdater)
        {
            RemoveObject(loanUpdater);
        }
        #endregion

        #region Pass hashes (the stand-in keeps none; no book asks for one)
        public IntPtr CreatePassHashProcessor(string user, string password)
        {
            return AddObject(new DrmClient());
        }

        public void SetDelegateForPassHash(IntPtr passHashProcessor, WorkflowsDone workflowsDone, ReportWorkflowProgress reportWorkflowProgress,
            ReportWorkflowError reportWorkflowError, RequestPassHash requestPassHash, ReportFollowUpURL reportFollowUpUrl)
        {
            GetObject<DrmClient>(passHashProcessor).Set(workflowsDone, reportWorkflowProgress, reportWorkflowError, requestPassHash, reportFollowUpUrl);
        }

        /// <summary>
        /// 1: no change.
        /// </summary>
        public int AddPassHash(IntPtr passHashProcessor, string passHash)
        {
            return 1;
        }

        public void DisposePassHashProcessor(IntPtr passHashProcessor)
        {
            RemoveObject(passHashProcessor);
        }
        #endregion
    }
}
