// Stand-in for the native reading/DRM engine, which cannot be had: this is not the engine itself.
// Licences: a DRM-free book carries one licence with one unrestricted permission of every type.
using System;
using System.Text;
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.Interop
{
    internal partial class NativeCommandExecutor
    {
        private sealed class LicenseEntry
        {
        }

        private sealed class PermissionEntry
        {
        }

        public void UpdateLicenseCache(IntPtr document)
        {
        }

        public int GetNumLicenses(IntPtr document)
        {
            return GetObject<Book>(document).License != IntPtr.Zero ? 1 : 0;
        }

        public IntPtr GetLicenseAtIndex(IntPtr document, int index)
        {
            return GetObject<Book>(document).License;
        }

        /// <summary>
        /// A DRM-free book has no resource id (the cloud identifier then hashes the file).
        /// </summary>
        public int GetLicenseResourceIdSize(IntPtr license)
        {
            return 0;
        }

        public void GetLicenseResourceId(IntPtr license, StringBuilder resourceId, int capacity)
        {
            FillBuffer(resourceId, capacity, string.Empty);
        }

        public int GetLicenseOperatorUrlSize(IntPtr license)
        {
            return 0;
        }

        public void GetLicenseOperatorUrl(IntPtr license, StringBuilder operatorUrl, int capacity)
        {
            FillBuffer(operatorUrl, capacity, string.Empty);
        }

        public void UpdatePermissionCache(IntPtr license, PermissionType permissionType)
        {
        }

        public uint GetNumberOfPermissions(IntPtr license, PermissionType permissionType)
        {
            return 1;
        }

        public IntPtr GetPermissionAtIndex(IntPtr license, PermissionType permissionType, uint index)
        {
            return AddObject(new PermissionEntry());
        }

        /// <summary>
        /// Zero: the permission never expires.
        /// </summary>
        public ulong GetPermissionExpiration(IntPtr permission)
        {
            return 0;
        }

        public bool GetPermissionConsumable(IntPtr permission)
        {
            return false;
        }

        public void GetPermissionDeviceId(IntPtr permission, StringBuilder deviceId, int capacity)
        {
            FillBuffer(deviceId, capacity, string.Empty);
        }

        public void GetPermissionLoanId(IntPtr permission, StringBuilder loanId, int capacity)
        {
            FillBuffer(loanId, capacity, string.Empty);
        }

        /// <summary>
        /// -1: no count, the permissions are not consumable.
        /// </summary>
        public int GetPermissionCurrentCount(IntPtr license, PermissionType permissionType)
        {
            return -1;
        }

        public void ConsumePermission(IntPtr license, PermissionType permissionType)
        {
        }

        public void ReleasePermission(IntPtr permission)
        {
            RemoveObject(permission);
        }
    }
}
