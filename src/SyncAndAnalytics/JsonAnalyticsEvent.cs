/*
 * JSON shape of one stored analytics event: its name, a numeric timestamp and a map of named,
 * typed properties, which UserActiveAnalyticsEvent reads back.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class JsonAnalyticsEvent
    {
        [JsonProperty("eventName")]
        public string EventName { get; set; }
        
        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("properties")]
        public IDictionary<string, JsonAnalyticsProperty> Properties { get; set; }

        public JsonAnalyticsEvent()
        {
        }
    }
}
