/*
 * Records a UserActive event with the seconds spent in the app and the current UTC day. It also
 * reads that time back from a stored JSON event, matching on the same event name and property key.
 */
using Fennovan.JalsaVel.SyncAndAnalytics;
using System;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class UserActiveAnalyticsEvent : AnalyticsEvent
    {
        private const string c_eventName = "UserActive";
        private const string c_totalTimeName = "totalTimeSpentInApp";

        protected override string EventName
        {
            get { return UserActiveAnalyticsEvent.c_eventName; }
        }

        public UserActiveAnalyticsEvent(long numberOfSecondsSpentInApp)
        {
            DataPieces.Add(new AnalyticsData<long>(UserActiveAnalyticsEvent.c_totalTimeName, numberOfSecondsSpentInApp));
            // The day is the UTC date in yyyy-MM-dd form, so events near midnight are filed under
            // the UTC day rather than the local one.
            DataPieces.Add(new AnalyticsData<string>("day", DateTime.UtcNow.ToString("yyyy-MM-dd")));
        }

        public static bool IsUserActiveAnalyticsEvent(JsonAnalyticsEvent analyticsEvent)
        {
            return analyticsEvent.EventName == UserActiveAnalyticsEvent.c_eventName;
        }

        public static long GetActiveTime(JsonAnalyticsEvent analyticsEvent)
        {
            JsonAnalyticsProperty totalTimeProperty;
            
            // A missing property, or a value that is not a whole number, gives 0, so a malformed
            // event counts as no active time.
            if (!analyticsEvent.Properties.TryGetValue(UserActiveAnalyticsEvent.c_totalTimeName, out totalTimeProperty))
            {
                return 0;
            }

            long time;
            
            if (!long.TryParse(totalTimeProperty.Value, out time))
            {
                return 0;
            }

            return time;
        }
    }
}
