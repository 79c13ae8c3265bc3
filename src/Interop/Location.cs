/*
 * Wraps a native bookmark location handle. The copy constructor shares the same handle and adds a
 * native reference, so each Location instance releases its own reference when disposed. ToString
 * reads the location's bookmark string into a buffer that grows as needed.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace Fennovan.JalsaVel.Interop
{
    public class Location : IDisposable
    {
        /// <summary>
        /// This is the HRESULT for ERROR_INSUFFICIENT_BUFFER, which the native call raises when the
        /// buffer is too small.
        /// </summary>
        private const int HResultInsufficientBuffer = unchecked((int)0x8007007A);

        private IntPtr m_loc;

        public Location(IntPtr rmLocation)
        {
            m_loc = rmLocation;
        }

        public Location(Location location)
        {
            m_loc = location.m_loc;
            NativeCommandExecutor.Instance.AddRefLocation(this);
        }

        public static implicit operator IntPtr(Location loc)
        {
            return loc.m_loc;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(64);
            while (true)
            {
                try
                {
                    NativeCommandExecutor.Instance.GetBookmarkLocation(m_loc, sb, sb.Capacity);

                    return sb.ToString();
                }
                catch (COMException ex)
                {
                    if (HResultInsufficientBuffer == ex.ErrorCode)
                    {
                        // Doubles the capacity and retries, going 64, 128, 256 and so on, until
                        // the string fits; any other COM error is rethrown.
                        sb.Capacity *= 2;
                        continue;
                    }

                    throw;
                }
            }
        }

        public void Dispose()
        {
            if (IntPtr.Zero != m_loc)
            {
                NativeCommandExecutor.Instance.ReleaseLocation(this);
            }
            m_loc = IntPtr.Zero;
        }
    }
}
