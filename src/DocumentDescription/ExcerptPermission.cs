using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Describes the copy (excerpt) permission of a protected book's license.
    /// </summary>
    public class ExcerptPermission : Permission
    {
        #region Overrides of Permission

        /// <summary>
        ///     The type of the Excerpt permission.
        /// </summary>
        protected override PermissionType Type
        {
            get
            {
                return PermissionType.Excerpt;
            }
        }

        public ExcerptPermission(System.IntPtr permission, System.IntPtr license)
            : base(permission, license)
        {
        }

        /// <summary>
        /// Create the textual description of this permission.
        /// </summary>
        /// <returns>
        /// The textual description of this permission.
        /// </returns>
        protected override string CreateDescription()
        {
            // An empty or null device ID means the permission is not tied to a device.
            var deviceId = GetDeviceId();
            var description = string.Empty;

            // There are four possible cases:
            // 1) License with no expiration or count on any device
            // 2) License with no expiration or count on a device
            // 3) License with expiration or count on any device
            // 4) License with expiration or count on a device
            
            if (ExpirationDate == null)
            {
                // A null count means no copy limit is reported.
                var count = GetCurrentCount();

                if (string.IsNullOrEmpty(deviceId))
                {
                    if (count != null)
                    {
                        // For example, a count of 5 fills the limit slot of the format string with
                        // 5.
                        description = string.Format(App.GetString("AllowCopyWithLimit"), count.Value);
                    }
                    else
                    {
                        description = App.GetString("AllowCopy");
                    }
                }
                else
                {
                    if (count != null)
                    {
                        description = string.Format(App.GetString("AllowCopyWithLimitOnDevice"), deviceId, count.Value);
                    }
                    else
                    {
                        description = string.Format(App.GetString("AllowCopyOnDevice"), deviceId);
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(deviceId))
                {
                    // An expiration wins over any count here, so a license with both shows only
                    // the date. The date is converted to local time before formatting.
                    description = string.Format(App.GetString("AllowCopyUntil"), ExpirationDate.Value.ToLocalTime().ToShortDateString());
                }
                else
                {
                    description = string.Format(App.GetString("AllowCopyOnDeviceUntil"), deviceId,
                        ExpirationDate.Value.ToLocalTime().ToShortDateString());
                }
            }

            return description;
        }
        
        #endregion
    }
}
