/*
 * Wraps permission and license handles from a native DRM library, queried through
 * NativeCommandExecutor.Instance, and turns them into expiry dates, usage counts and display text.
 * A factory picks the subclass from the permission type, and each subclass supplies its type and
 * how its description is built, which the base caches on first read. Remaining counts and
 * consumption go through the license handle for the subclass's type, while device id, loan id and
 * release use the permission handle.
 */
using System;
using System.Text;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.DocumentDescription
{
    // The Abstract Permissions base class defines methods
    // that are shared with all three of the permission types
    // that the AdobeDRM library uses.
    
    public abstract class Permission : IDisposable
    {
        #region Member Variables

        /// <summary>
        /// This is the Permission handle as given by 
        /// the ADEPT DRM library.
        /// </summary>
        private readonly IntPtr m_permission;

        /// <summary>
        /// This is the License handle as given by 
        /// the ADEPT DRM library.
        /// </summary>
        private readonly IntPtr m_license;

        /// <summary>
        /// This stores the date that the permission
        /// expires, or null if the permission has
        /// no expiration date.
        /// </summary>
        private readonly DateTime? m_expirationDate;

        #endregion

        #region Member variables that are calculated when necessary
        /// <summary>
        /// Lazily filled caches, set by Description and IsConsumable, so each native query or
        /// description build is normally made once per object.
        /// </summary>
        private string m_description;
        private bool? m_isConsumable;
        #endregion


        #region Abstract Properties / Functions
        protected abstract PermissionType Type { get; }
        protected abstract string CreateDescription();
        #endregion


        #region All Properties

        /// <summary>
        /// Get a humanly-readable string that describes this permission.
        /// </summary>
        /// <returns>A humanly readable string that describes this permission.</returns>
        public string Description
        {
            get
            {
                // An empty result counts as not cached, so a description that builds to an empty
                // string is rebuilt on every read.
                if (string.IsNullOrEmpty(m_description))
                {
                    m_description = CreateDescription();
                }

                return (m_description);
            }
        }

        public bool IsStillAvailable
        {
            get
            {
                int? count = GetCurrentCount();
                // A permission that is not consumable has no count and is always available; a
                // consumable one needs a use left, so a count of 0 gives false.
                return (!count.HasValue || (count > 0));
            }
        }

        private bool IsConsumable
        {
            get
            {
                if (!m_isConsumable.HasValue)
                {
                    m_isConsumable = NativeCommandExecutor.Instance.GetPermissionConsumable(m_permission);
                }

                return (m_isConsumable.Value);
            }
        }

        /// <summary>
        /// Get the date that this permission expires, or
        /// null if it never does.
        /// </summary>
        public DateTime? ExpirationDate
        {
            get
            {
                return (m_expirationDate);
            }
        }

        #endregion

        #region Constructors

        public Permission(IntPtr permission, IntPtr license)
        {
            m_permission = permission;
            m_license = license;

            ulong expirationTime = NativeCommandExecutor.Instance.GetPermissionExpiration(m_permission);
            // The native expiry is milliseconds after AppSettings.UnixEpoch, with 0 meaning no
            // expiry; for example 86,400,000 gives a date one day after that epoch.
            m_expirationDate = (expirationTime > 0) ? AppSettings.UnixEpoch.AddMilliseconds((double)expirationTime) : (DateTime?)null;
        }

        public static Permission CreatePermission(PermissionType permissionType, IntPtr permission, IntPtr license)
        {
            switch (permissionType)
            {
                case PermissionType.Display:
                // Borrow permissions share the Display class, so their Type reports Display.
                case PermissionType.Borrow:
                    return (new DisplayPermission(permission, license));
                case PermissionType.Excerpt:
                    return (new ExcerptPermission(permission, license));
                case PermissionType.Print:
                    return (new PrintPermission(permission, license));
                default:
                    throw new ArgumentOutOfRangeException("There is no class that deals with this type of permission.");
            }
        }
        #endregion

        /// <summary>
        /// Borrow has no case here, so asking for its message throws.
        /// </summary>
        private static string GetNoPermissionMessage(PermissionType permissionType)
        {
            switch (permissionType)
            {
                case PermissionType.Display:
                    return (App.GetString("AllowViewing"));
                case PermissionType.Excerpt:
                    return (App.GetString("NoCopyAllowed"));
                case PermissionType.Print:
                    return (App.GetString("NoPrintingAllowed"));
                default:
                    throw new ArgumentOutOfRangeException("There is no message for this type of permission.");
            }
        }

        public static string PickPermissionDescription(Permission[] permissions, PermissionType permissionType)
        {
            // A null array, an empty array or a null first entry all count as having no permission
            // of this type and fall back to the fixed message.
            if ( (permissions == null) || (permissions.Length <= 0) || (permissions[0] == null) )
            {
                return (GetNoPermissionMessage(permissionType));
            }

            // With several entries, only the last one's description is shown.
            return (permissions[permissions.Length - 1].Description);
        }

        protected string GetDeviceId()
        {
            // The native call writes into this 1024-character buffer and is given its capacity as
            // the limit.
            var sb = new StringBuilder(1024);
            NativeCommandExecutor.Instance.GetPermissionDeviceId(m_permission, sb, sb.Capacity);
            return (sb.ToString());
        }

        protected int? GetCurrentCount()
        {
            if (!IsConsumable)
            {
                return (null);
            }

            // The count comes from the license for this subclass's Type, not from the permission
            // handle.
            return (NativeCommandExecutor.Instance.GetPermissionCurrentCount(m_license, Type));
        }

        public void Consume()
        {
            int? count = GetCurrentCount();
            // Non-consumable permissions (null count) and exhausted ones are left untouched, so
            // the native consume call is made only when a use remains.
            if ((count == null) || (count <= 0))
            {
                return;
            }

            NativeCommandExecutor.Instance.ConsumePermission(m_license, this.Type);
        }

        public string GetLoanId()
        {
            var sb = new StringBuilder(1024);
            NativeCommandExecutor.Instance.GetPermissionLoanId(m_permission, sb, sb.Capacity);
            return (sb.ToString());
        }

        public void Dispose()
        {
            // Only the permission handle is released here; the license handle is not.
            NativeCommandExecutor.Instance.ReleasePermission(m_permission);
        }
    }


    /// <summary>
    /// This classs describes whether or not the user can view a book,
    /// and if so, whether it is only for certain devices and if the
    /// permission ever expires.
    /// </summary>
    
    public class DisplayPermission : Permission
    {
        /// <summary>
        /// GetCurrentCount and Consume use this to choose which count on the license to read or
        /// spend.
        /// </summary>
        protected override PermissionType Type
        {
            get
            {
                return (PermissionType.Display);
            }
        }

        #region Constructors
        public DisplayPermission(IntPtr permission, IntPtr license) : base(permission, license)
        {
        }


        #endregion

        /// <summary>
        /// Picks one of four resource strings from whether a device id is present and whether an
        /// expiry exists; the expiry is converted to local time in short date form, and the device
        /// id fills the first placeholder when present.
        /// </summary>
        protected override string CreateDescription()
        {
            string deviceId = GetDeviceId();
            
            string description = string.Empty;
            if (ExpirationDate == null)
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    description = App.GetString("AllowViewing");
                }
                else
                {
                    description = string.Format(App.GetString("AllowViewingOnDevice"), deviceId);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    description = string.Format(App.GetString("AllowViewingUntil"), ((DateTime)ExpirationDate).ToLocalTime().ToShortDateString());
                }
                else
                {
                    description = string.Format(App.GetString("AllowViewingOnDeviceUntil"), deviceId, ((DateTime)ExpirationDate).ToLocalTime().ToShortDateString());
                }
            }

            return (description);
        }
    }
}
