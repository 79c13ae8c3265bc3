/*
 * Builds the localized text shown for a print permission. CreateDescription picks one of six
 * resource strings from three inputs supplied by the Permission base class. The first input is
 * whether ExpirationDate is set. The second is whether GetDeviceId returns a device. The third,
 * checked only when there is no expiry, is whether GetCurrentCount returns a limit.
 */
using System;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.DocumentDescription
{   
    public class PrintPermission : Permission
    {
        /// <summary>
        /// Identifies this subclass to the base class as the print kind of permission.
        /// </summary>
        protected override PermissionType Type
        {
            get { return PermissionType.Print; }
        }

        /// <summary>
        /// Both handles are passed unchanged to the Permission constructor.
        /// </summary>
        public PrintPermission(IntPtr permission, IntPtr license)
            : base(permission, license)
        {
        }

        /// <summary>
        /// A null or empty device id means there is no device restriction. For example, no expiry,
        /// device "D1" and a count of 5 select AllowPrintingWithLimitOnDevice, with "D1" as the
        /// first format argument and 5 as the second.
        /// </summary>
        protected override string CreateDescription()
        {
            string deviceRestriction = GetDeviceId();
            string description = String.Empty;
            if (!ExpirationDate.HasValue)
            {
                // The count is fetched only in this branch, so a permission with an expiry never
                // shows a limit.
                int? printLimit = GetCurrentCount();
                
                if (String.IsNullOrEmpty(deviceRestriction))
                {
                    if (printLimit.HasValue)
                    {
                        description = String.Format(App.GetString("AllowPrintingWithLimit"), printLimit.Value);
                    }
                    else
                    {
                        description = App.GetString("AllowPrinting");
                    }
                }
                else
                {
                    if (printLimit.HasValue)
                    {
                        description = String.Format(App.GetString("AllowPrintingWithLimitOnDevice"), deviceRestriction, printLimit.Value);
                    }
                    else
                    {
                        description = String.Format(App.GetString("AllowPrintingOnDevice"), deviceRestriction);
                    }
                }
            }
            else
            {
                if (String.IsNullOrEmpty(deviceRestriction))
                {
                    // The expiry is converted to local time and formatted as a short date in the
                    // current culture before it is inserted.
                    description = String.Format(App.GetString("AllowPrintingUntil"), ExpirationDate.Value.ToLocalTime().ToShortDateString());
                }
                else
                {
                    description = String.Format(App.GetString("AllowPrintingOnDeviceUntil"), deviceRestriction, ExpirationDate.Value.ToLocalTime().ToShortDateString());
                }
            }

            return description;
        }
    }
}
