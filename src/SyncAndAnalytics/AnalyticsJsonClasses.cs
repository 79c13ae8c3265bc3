/*
 * Data contracts for an error response holding a status string and an error with message, type and
 * numeric code; each DataMember name is its JSON key.
 */
using System.Runtime.Serialization;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    [DataContract]
    public class AnalyticsError
    {
        [DataMember(Name = "message")]
        public string Message { get; set; }
        [DataMember(Name = "type")]
        public string Type { get; set; }
        [DataMember(Name = "code")]
        public int Code { get; set; }
    }

    [DataContract]
    public class AnalyticsErrorStatus
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }
        [DataMember(Name = "error")]
        public AnalyticsError Error { get; set; }
    }
}
