using System;

namespace Fennovan.JalsaVel.Interop
{
    /// <summary>
    /// Wraps a native content iterator handle; a zero handle counts as invalid and is not released.
    /// </summary>
    public class ContentIterator : IDisposable
    {
        private readonly IntPtr m_iterator;

        public bool IsValid
        {
            get
            {
                return (IntPtr.Zero != m_iterator);
            }
        }

        public ContentIterator(IntPtr iterator)
        {
            m_iterator = iterator;
        }

        public static implicit operator IntPtr(ContentIterator iterator)
        {
            return iterator.m_iterator;
        }

        /// <summary>
        /// The handle is not cleared, so calling Dispose twice releases the native iterator twice.
        /// </summary>
        public void Dispose()
        {
            if (m_iterator != IntPtr.Zero)
            {
                NativeCommandExecutor.Instance.ReleaseContentIterator(m_iterator);
            }
        }
    }
}
