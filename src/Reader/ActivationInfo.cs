/*
 * Reads the user id, username and authority of a native activation handle into strings once, at
 * construction.
 */
using System;
using System.Text;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.Reader
{
    public class ActivationInfo
    {
        /// <summary>
        /// The user id buffer has a fixed capacity, unlike the other two, which are sized from the
        /// native side.
        /// </summary>
        private const int ACS_SIZE_USER_ID = 1024;
        /// <summary>
        /// Added to each reported size, so a reported size of 10 gives a capacity of 12.
        /// </summary>
        private const int NULL_TERMINATION = 2;

        public string UserId
        {
            get { return m_userId; }
        }

        public string Username
        {
            get { return m_username; }
        }

        public string Authority
        {
            get { return m_authority; }
        }

        private readonly string m_userId;
        private readonly string m_username;
        private readonly string m_authority;

        public ActivationInfo(IntPtr activation)
        {
            var userIdBuilder = new StringBuilder(ACS_SIZE_USER_ID);
            // The builder's capacity is passed as the buffer length, so the native call knows how
            // much it may write.
            NativeCommandExecutor.Instance.GetUserId(activation, userIdBuilder, userIdBuilder.Capacity);
            m_userId = userIdBuilder.ToString();

            // The size is queried before the buffer is allocated, and the same handle is used for
            // both calls.
            int usernameLength = NativeCommandExecutor.Instance.GetActivationUsernameSize(activation);
            var usernameBuilder = new StringBuilder(usernameLength + NULL_TERMINATION);
            NativeCommandExecutor.Instance.GetActivationUsername(activation, usernameBuilder, usernameBuilder.Capacity);
            m_username = usernameBuilder.ToString();

            int authorityLength = NativeCommandExecutor.Instance.GetActivationAuthoritySize(activation);
            var authorityBuilder = new StringBuilder(authorityLength + NULL_TERMINATION);
            NativeCommandExecutor.Instance.GetActivationAuthority(activation, authorityBuilder, authorityBuilder.Capacity);
            m_authority = authorityBuilder.ToString();
        }
    }
}
