/*
 * Base for analytics events: it stamps the UTC creation time, lets subclasses add named data
 * pieces in their constructors, and converts the whole event into a JSON event object.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public abstract class AnalyticsEvent
    {
        protected abstract string EventName { get; }
        private readonly DateTime m_timestamp;
        private readonly List<IAnalyticsData> m_dataPieces;

        protected List<IAnalyticsData> DataPieces
        {
            get { return m_dataPieces; }
        }

        public AnalyticsEvent()
        {
            m_timestamp = DateTime.UtcNow;
            m_dataPieces = new List<IAnalyticsData>();
        }

        public JsonAnalyticsEvent GenerateJsonAnalyticsEvent()
        {
            var propDictionary = new Dictionary<string, JsonAnalyticsProperty>();
            // Properties are keyed by piece name, so two pieces with the same name make
            // Dictionary.Add throw ArgumentException.
            m_dataPieces.ForEach((d) => propDictionary.Add(d.Name, d.GenerateJsonAnalyticsProperty()));

            return new JsonAnalyticsEvent { EventName = this.EventName, Timestamp = Settings.AppSettings.ConvertDateTimeToUnixTimestamp(m_timestamp), Properties = propDictionary };
        }
    }
}
