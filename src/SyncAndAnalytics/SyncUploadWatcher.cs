/*
 * A cancel flag shared between the background page-turn send and other threads. Each read and
 * write locks on the instance, so a set from one thread is seen by the sender.
 */
namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class SyncUploadWatcher
    {
        private bool m_shouldCancelSyncUpload;

        public bool ShouldCancelSyncUpload
        {
            get
            {
                bool shouldCancel;
                lock (this)
                {
                    shouldCancel = m_shouldCancelSyncUpload;
                }
                return shouldCancel;
            }
        }

        public SyncUploadWatcher()
        {
            m_shouldCancelSyncUpload = false;
        }

        /// <summary>
        /// Called at the start of each send, so only a set made during that send cancels it.
        /// </summary>
        public void ResetShouldCancelSyncUpload()
        {
            lock (this)
            {
                m_shouldCancelSyncUpload = false;
            }
        }

        public void SetShouldCancelSyncUpload()
        {
            lock (this)
            {
                m_shouldCancelSyncUpload = true;
            }
        }
    }
}
