/*
 * Wraps a native content-iterator handle that can be passed as an IntPtr and is released through
 * the native executor on disposal. A zero handle counts as invalid.
 */
using System;

namespace Fennovan.JalsaVel.Interop
{
    public class ContentIterator : IDisposable
    {
        private IntPtr m_iterator;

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

        public void Dispose()
        {
            if (m_iterator != IntPtr.Zero)
            {
                NativeCommandExecutor.Instance.ReleaseContentIterator(m_iterator);
                // Zeroing the handle makes later Dispose calls do nothing.
                m_iterator = IntPtr.Zero;
            }
        }
    }
}
