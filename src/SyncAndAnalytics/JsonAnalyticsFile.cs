/*
 * JSON shape of one analytics file: the account, the schema version, the same userId, hmac and
 * expiration values the bookmark requests send, a UTC offset, the header properties and the list
 * of events.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class JsonAnalyticsFile
    {
        [JsonProperty("analyticsAccount")]
        public string AnalyticsAccount { get; set; }

        [JsonProperty("schemaVersion")]
        public string SchemaVersion { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("hmac")]
        public string Hmac { get; set; }

        [JsonProperty("expiration")]
        public string Expiration { get; set; }

        [JsonProperty("utcOffset")]
        public int UtcOffset { get; set; }

        /// <summary>
        /// Each entry is serialized as a JsonAnalyticsEvent object, in list order.
        /// </summary>
        [JsonProperty("eventList")]
        public IList<JsonAnalyticsEvent> EventList { get; set; }
        
        [JsonProperty("headerProperties")]
        public IDictionary<string, JsonAnalyticsProperty> HeaderProperties { get; set; }
    }
}
