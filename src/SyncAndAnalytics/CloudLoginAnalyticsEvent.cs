/*
 * Analytics event with no data of its own, sent under the name CloudLogin.
 */
namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class CloudLoginAnalyticsEvent : AnalyticsEvent
    {
        protected override string EventName { get { return "CloudLogin"; } }

        public CloudLoginAnalyticsEvent()
        {
        }
    }
}
