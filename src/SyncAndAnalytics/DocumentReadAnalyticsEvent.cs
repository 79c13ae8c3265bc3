using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// One class covers both ends of a reading session; the flag only picks the event name.
    /// </summary>
    public class DocumentReadAnalyticsEvent : BookAnalyticsEvent
    {
        private readonly string m_eventName;
        
        protected override string EventName
        {
            get { return m_eventName; }
        }

        // AOP: eventName has to be true for beginning read and false for ending read
        public DocumentReadAnalyticsEvent(bool didStartReading, DocumentLibraryItem libraryItem) : base(libraryItem)
        {
            m_eventName = didStartReading ? "DocumentReadBegin" : "DocumentReadEnd";
        }
    }
}
