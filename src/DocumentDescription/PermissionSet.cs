/*
 * Reads a document's license through NativeCommandExecutor and turns it into one permission array
 * per PermissionType, one description per type, a resource id, a loan id and the latest borrow
 * expiration. All reading happens in the constructor. GetDocumentLicense refreshes the license
 * cache and takes the first license. CreatePermissions builds each type's array, and
 * CreatePermissionDescriptions summarises the arrays. Availability checks and consumption look
 * only at the first permission of a type. When the document has no license, the constructor stops
 * early and every field stays null. Dispose handles that case and releases every permission it
 * holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    public class PermissionSet : IDisposable
    {
        /// <summary>
        /// Indexed by the integer value of PermissionType. The array length is the number of enum
        /// values, so every value must fall in 0 to count-1.
        /// </summary>
        private readonly Permission[][] m_permissions;
        /// <summary>
        /// One entry per PermissionType, in the order Enum.GetValues returns them, which is the
        /// same order used to index m_permissions.
        /// </summary>
        private readonly string[] m_permissionsDescriptions;
        private readonly string m_loanId;
        private readonly DateTime? m_loanExpiration;
        private readonly string m_resourceId;
        public string[] PermissionsDescriptions
        {
            get { return m_permissionsDescriptions; }
        }

        public string LoanId
        {
            get { return m_loanId; }
        }

        public DateTime? LoanExpiration
        {
            get { return m_loanExpiration; }
        }

        public string ResourceId
        {
            get { return m_resourceId; }
        }

        public PermissionSet(IntPtr document)
        {
            var license = GetDocumentLicense(document);
            // With no license, the resource id, loan id, permissions and descriptions all remain
            // null.
            if (license == IntPtr.Zero)
            {
                return;
            }

            // The buffer is sized from the native size query plus two characters, and its capacity
            // is passed to the native call as the length limit.
            var resourceId = new System.Text.StringBuilder(NativeCommandExecutor.Instance.GetLicenseResourceIdSize(license) + 2);
            NativeCommandExecutor.Instance.GetLicenseResourceId(license, resourceId, resourceId.Capacity);
            m_resourceId = resourceId.ToString();

            var permissionTypes = Enum.GetValues(typeof (PermissionType));
            m_permissions = new Permission[permissionTypes.Length][];

            string loanId;
            foreach (PermissionType permission in permissionTypes)
            {
                // Each type's array is stored at its enum value. The loan id kept is the first
                // non-empty one found while walking the types in enum order.
                m_permissions[(int)permission] = CreatePermissions(license, permission, out loanId);
                if (string.IsNullOrEmpty(m_loanId) && !string.IsNullOrEmpty(loanId))
                {
                    m_loanId = loanId;
                }
            }

            m_permissionsDescriptions = CreatePermissionDescriptions(m_permissions);
            // Keeps the latest non-null ExpirationDate among the Borrow permissions; an equal date
            // does not replace the current one. Example: dates of day 5, none and day 9 give day
            // 9. With no dated Borrow permission, LoanExpiration stays null.
            if (m_permissions[(int) PermissionType.Borrow] != null)
            {
                foreach (var permission in m_permissions[(int) PermissionType.Borrow])
                {
                    if (permission.ExpirationDate != null)
                    {
                        if (m_loanExpiration != null)
                        {
                            if (permission.ExpirationDate.Value <= m_loanExpiration.Value)
                            {
                                continue;
                            }
                        }
                        m_loanExpiration = permission.ExpirationDate;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the native license cache before counting. Returns IntPtr.Zero when the count
        /// is zero or less; otherwise returns the license at index 0, and any later licenses are
        /// not read.
        /// </summary>
        public static IntPtr GetDocumentLicense(IntPtr document)
        {
            NativeCommandExecutor.Instance.UpdateLicenseCache(document);

            if (NativeCommandExecutor.Instance.GetNumLicenses(document) <= 0)
            {
                return IntPtr.Zero;
            }

            // we only care for the first license since our documents have only one
            IntPtr license = NativeCommandExecutor.Instance.GetLicenseAtIndex(document, 0);
            return license;
        }
        /// <summary>
        /// Refreshes the permission cache for this type, then walks indices 0 to count-1, skipping
        /// zero handles. With no permissions it returns an empty array rather than null. loanId
        /// ends as the first non-empty id among the created permissions, or null if there is none.
        /// </summary>
        private Permission[] CreatePermissions(IntPtr license, PermissionType permissionType, out string loanId)
        {
            NativeCommandExecutor.Instance.UpdatePermissionCache(license, permissionType);
            uint numPermissions = NativeCommandExecutor.Instance.GetNumberOfPermissions(license, permissionType);
            var permission = new List<Permission>();
            loanId = null;

            for (uint i = 0; i < numPermissions; i++)
            {
                var nativePermission = NativeCommandExecutor.Instance.GetPermissionAtIndex(license, permissionType, i);
                if (nativePermission == IntPtr.Zero)
                {
                    continue;
                }

                // CreatePermission may return null; only the permissions it creates are added.
                var newPermission = Permission.CreatePermission(permissionType, nativePermission, license);
                if (newPermission != null)
                {
                    var id = newPermission.GetLoanId();
                    if (string.IsNullOrEmpty(loanId) && !string.IsNullOrEmpty(id))
                    {
                        loanId = id;
                    }
                    permission.Add(newPermission);
                }
            }
            return permission.ToArray();
        }

        private string[] CreatePermissionDescriptions(Permission[][] permissions)
        {
            var permissionTypes = Enum.GetValues(typeof(PermissionType));
            var permissionDescriptions = new List<string>();
            foreach (PermissionType permissionType in permissionTypes)
            {
                // PickPermissionDescription gets the whole array for each type and returns the
                // single description kept for it.
                permissionDescriptions.Add(Permission.PickPermissionDescription(permissions[(int) permissionType], permissionType));
            }
            return permissionDescriptions.ToArray();
        }

        /// <summary>
        /// Only the first permission of the type decides the answer. The result is false when that
        /// type's array is null or empty.
        /// </summary>
        public bool IsPermissionAvailable(PermissionType permissionType)
        {
            return m_permissions[(int)permissionType] != null && m_permissions[(int) permissionType].Length > 0
                       ? m_permissions[(int) permissionType][0].IsStillAvailable
                       : false;
        }

        /// <summary>
        /// Consumes only the first permission of the type, and does nothing when there are none.
        /// </summary>
        public void ConsumePermission(PermissionType permissionType)
        {
            if (m_permissions[(int) permissionType] == null || m_permissions[(int) permissionType].Length <= 0)
            {
                return;
            }

            m_permissions[(int) permissionType][0].Consume();
        }

        public void Dispose()
        {
            // m_permissions is null when the constructor found no license.
            if (m_permissions == null)
            {
                return;
            }

            foreach (var permissionSet in m_permissions)
            {
                if (permissionSet == null)
                {
                    continue;
                }

                foreach (var permission in permissionSet)
                {
                    if (permission != null)
                    {
                        permission.Dispose();
                    }
                }
            }
        }
    }
}
