/*
 * Gives native code a set-timeout callback, passed as a delegate, that later calls
 * NativeCommandExecutor.FireTimer on the dispatcher of the thread that scheduled it. A positive
 * delay starts a System.Timers.Timer, whose Elapsed event runs on a thread-pool thread and posts
 * the firing back to that dispatcher. A zero or negative delay queues the firing on the dispatcher
 * at once. The delegate fields keep the delegates that native code holds reachable.
 */
using System.Windows.Threading;
using System.Timers;

namespace Fennovan.JalsaVel.Interop
{
    /// <summary>
    /// A class wrap to use DotNet timer for DRM Process Callback or so.
    ///  http://msdn.microsoft.com/en-us/library/system.windows.threading.dispatcher.aspx
    /// </summary>
    class TimerCallback
    {
        private readonly NativeCommandExecutor.SetTimeout m_setTimeout;
        private readonly NativeCommandExecutor.Cancel m_cancel;
        private readonly System.Timers.Timer m_timer;
        private Dispatcher m_currentDispatcher;

        public NativeCommandExecutor.SetTimeout SetTimeout { get { return m_setTimeout; } }
        public NativeCommandExecutor.Cancel Cancel { get { return m_cancel; } }

        public TimerCallback()
        {
            m_setTimeout = SetTimeoutImpl;
            m_cancel = CancelImpl;
            m_timer = new System.Timers.Timer();
            m_timer.Elapsed += OnTimedEvent;
        }


        public void SetTimeoutImpl(int milliseconds)
        {
            // Overwritten on every call, so the firing goes to whichever thread scheduled most
            // recently.
            m_currentDispatcher = Dispatcher.CurrentDispatcher;
            if (milliseconds > 0)
            {
                m_timer.Interval = milliseconds;
                m_timer.Enabled = true;
            }
            else
            {
                // The firing is queued with BeginInvoke instead of being called inside
                // SetTimeoutImpl, so it runs after the current dispatcher work completes.
                m_currentDispatcher.BeginInvoke(new FireTimer(FireTimerImpl), null);
            }
        }


        public void CancelImpl()
        {
        }


        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            // Disabling the timer on the first Elapsed makes it fire once per SetTimeoutImpl call,
            // even though the timer's AutoReset is left at its default.
            m_timer.Enabled = false;
            m_currentDispatcher.BeginInvoke(new FireTimer(FireTimerImpl), null);
        }

        private void FireTimerImpl()
        {
            NativeCommandExecutor.Instance.FireTimer();
        }

        public delegate void FireTimer();
    }
}
