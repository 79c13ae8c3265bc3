/*
 * Snapshots the main window's actual width and height when built, 0 for each when there is no main
 * window, and may carry one analytics event, so later work on a background thread reads fixed
 * sizes instead of the live window.
 */
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class AnalyticsDataContainer
    {
        private readonly double m_mainWindowActualWidth;
        private readonly double m_mainWindowActualHeight;
        public double MainWindowActualWidth { get { return m_mainWindowActualWidth; } }
        public double MainWindowActualHeight { get { return m_mainWindowActualHeight; } }

        public AnalyticsEvent AnalyticsEvent { get; set; }

        public AnalyticsDataContainer()
        {
            m_mainWindowActualHeight = App.Instance.MainWindow != null ? App.Instance.MainWindow.ActualHeight : 0;
            m_mainWindowActualWidth = App.Instance.MainWindow != null ? App.Instance.MainWindow.ActualWidth : 0;
        }

        public AnalyticsDataContainer(AnalyticsEvent analyticsEvent) : this()
        {
            this.AnalyticsEvent = analyticsEvent;
        }

        /// <summary>
        /// Copies only the window sizes and leaves AnalyticsEvent null, so the copy carries
        /// dimensions without an event.
        /// </summary>
        public AnalyticsDataContainer(AnalyticsDataContainer dataContainerSource)
        {
            m_mainWindowActualHeight = dataContainerSource.m_mainWindowActualHeight;
            m_mainWindowActualWidth = dataContainerSource.m_mainWindowActualWidth;
        }
    }
}
