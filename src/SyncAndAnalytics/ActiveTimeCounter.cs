/*
 * Accumulates seconds of user activity, treating time as active until the inactivity timer fires.
 * Reset closes the open period and starts a new one, restarting the timer. If no Reset arrives
 * within the timer period, the Elapsed handler calls Stop, which adds the time since the last
 * start. GetTotalTime reads the sum and ZeroCounter clears it, and a flagged clock change discards
 * the open period.
 */
using System;
using System.Timers;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class ActiveTimeCounter
    {
        private readonly Timer m_inactiveTimer;

        private double m_activeWindowTime;

        private DateTime? m_lastInactiveTimerStart;

        private bool m_timeWasChanged;

        /// <summary>
        /// The period is in milliseconds, as for System.Timers.Timer. With 30000, Resets at 0 s and
        /// 10 s followed by no further Reset add 10 s, then 30 s more when the timer fires at 40 s.
        /// </summary>
        public ActiveTimeCounter(double period)
        {
            m_activeWindowTime = 0.0;

            m_inactiveTimer = new Timer(period);
            m_inactiveTimer.Elapsed += new ElapsedEventHandler(OnInactivityTimerElapsed);
        }

        private void Start()
        {
            lock (this)
            {
                m_lastInactiveTimerStart = DateTime.UtcNow;
                m_inactiveTimer.Enabled = true;
            }
        }

        public void Stop()
        {
            lock (this)
            {
                m_inactiveTimer.Enabled = false;

                if (m_lastInactiveTimerStart == null)
                {
                    return;
                }

                TimeSpan interval = DateTime.UtcNow - (DateTime)m_lastInactiveTimerStart;

                // The period is dropped together with its start time, so the next Stop adds nothing
                // unless Start runs first.
                if (interval.TotalSeconds < 0.0 || m_timeWasChanged)
                {
                    m_timeWasChanged = false;
                    m_lastInactiveTimerStart = null;
                    return;
                }

                m_activeWindowTime += interval.TotalSeconds;
                m_lastInactiveTimerStart = null;
            }
        }

        public void Reset()
        {
            Stop();
            Start();
        }

        private void OnInactivityTimerElapsed(object source, ElapsedEventArgs e)
        {
            Stop();
        }

        public void ZeroCounter()
        {
            lock (this)
            {
                m_activeWindowTime = 0.0;
            }
        }

        /// <summary>
        /// Convert.ToInt64 rounds half to even, so 12.5 gives 12 and 13.5 gives 14. A negative sum
        /// returns false with 0, and a sum too large for long returns true with -1.
        /// </summary>
        public bool GetTotalTime(out long totalTime)
        {
            lock (this)
            {
                totalTime = 0;
                if (m_activeWindowTime < 0)
                {
                    return false;
                }

                try
                {
                    totalTime = Convert.ToInt64(m_activeWindowTime);
                    return true;
                }
                catch (OverflowException)
                {
                    totalTime = -1;
                    return true;
                }
            }
        }

        public void SetTimeWasChanged()
        {
            lock (this)
            {
                m_timeWasChanged = true;
            }
        }
    }
}
