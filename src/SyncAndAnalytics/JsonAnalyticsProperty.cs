/*
 * One analytics property as two strings, its type name and its value text, keyed by name in the
 * owning dictionary.
 */
using System;

using Newtonsoft.Json;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class JsonAnalyticsProperty
    {
        #region Impelmentation

        [JsonProperty("propertyType")]
        public string Type { get; set; }

        [JsonProperty("propertyValue")]
        public string Value { get; set; }

        #endregion
    }
}
