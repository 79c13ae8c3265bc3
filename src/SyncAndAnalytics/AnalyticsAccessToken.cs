/*
 * Maps the JSON body of a successful login response onto four string properties, taken from the
 * expiration, refreshToken, userId and hmac keys.
 */
using System.Runtime.Serialization;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    [DataContract]
    public class AnalyticsAccessToken
    {
        [DataMember(Name="expiration")]
        public string Expiration { get; set; }
		
		[DataMember(Name="refreshToken")]
        public string RefreshToken { get; set; }
		
		[DataMember(Name="userId")]
        public string UserId { get; set; }

		[DataMember(Name="hmac")]
        public string Hmac { get; set; }
    }
}
